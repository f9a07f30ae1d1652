/*
 * Holds an optional lower and upper bound as one value, where a null bound leaves that side open.
 * The bound setters swap values so the minimum never ends above the maximum. center and range read
 * the midpoint and half-width and, when assigned, move or resize the bounds. The remaining members
 * test membership, score closeness and draw random values.
 */
using System;

namespace TalraNia.util {
    public struct DoubleRange {
        private System.Nullable<double> _valMax;
        private System.Nullable<double> _valMin;
        public System.Nullable<double> valMax {
            get { return _valMax; }
            set {
                // A maximum at or below the current minimum swaps in as the new minimum: with min
                // 5, setting max 3 leaves min 3 and max 5.
                if (value != null && _valMin != null && _valMin >= value) {
                    _valMax = _valMin;
                    _valMin = value;
                    return;
                }
                _valMax = value;
            }
        }
        public System.Nullable<double> valMin {
            get { return _valMin; }
            set {
                if (value != null && _valMax != null && _valMax <= value) {
                    _valMin = _valMax;
                    _valMax = value;
                    return;
                }
                _valMin = value;
            }
        }
        public System.Nullable<double> center {
            get {
                return _valMax != null && _valMin != null ? _valMin + range : null;
            }
            set {
                if (_valMax == null && _valMin == null) {
                    _valMax = value;
                    _valMin = value;
                    return;
                }
                // With only a minimum set, the gap to value becomes the half-width and range fills
                // in the maximum: min 10 and center 14 give max 18, while center 6 first moves 10
                // into max and then gives min 2.
                if (_valMax == null) {
                    double valCenter = value.Value - _valMin.Value;
                    if (valCenter < 0) {
                        _valMax = _valMin;
                        _valMin = null;
                    }
                    range = Math.Abs(valCenter);
                    return;
                }
                if (_valMin == null) {
                    double valCenter = _valMax.Value - value.Value;
                    if (valCenter < 0) {
                        _valMin = _valMax;
                        _valMax = null;
                    }
                    range = Math.Abs(valCenter);
                    return;
                }
                // With both bounds set, the half-width is kept and the bounds shift around the new
                // center; a null value throws at .Value.
                double rValue = range.Value;
                _valMin = value.Value - rValue;
                _valMax = value.Value + rValue;
            }
        }
        public System.Nullable<double> range {
            get {
                return _valMax != null && _valMin != null ? (_valMax - _valMin) / 2 : null;
            }
            set {
                if (_valMax == null && _valMin == null) {
                    return;
                }
                if (_valMax == null) {
                    _valMax = _valMin + value * 2;
                    return;
                }
                if (_valMin == null) {
                    _valMin = _valMax - value * 2;
                    return;
                }
                double nCenter = center.Value;
                _valMin = nCenter - value;
                _valMax = nCenter + value;
            }
        }
        public DoubleRange(System.Nullable<double> valMin, System.Nullable<double> valMax)
            : this() {
            // The setters run in this order, so reversed arguments are swapped: DoubleRange(8, 3)
            // stores min 3 and max 8.
            this.valMax = valMax;
            this.valMin = valMin;
        }
        public bool isInRange(double val) {
            return (valMax == null || val <= valMax.Value)
            && (valMin == null || val >= valMin.Value);
        }
        public System.Nullable<double> dist(double val) {
            // With only a minimum the result is -exp(min - val), which is -1 at min and tends to 0
            // above it. With only a maximum it is exp(val - max), which is 1 at max. With both
            // bounds, min maps to -1 and max to 1 linearly, so min 0, max 10 and val 15 give 2,
            // and equal bounds give 1.
            if (_valMax == null && _valMin == null)
                return null;
            if (_valMax == null)
                return -Math.Exp(_valMin.Value - val);
            if (_valMin == null)
                return Math.Exp(val - _valMax.Value);
            return FuncSpezzata.GetLinearValue(val, _valMin.Value, -1, _valMax.Value, 1);
        }
        private static Random Rnd = new Random();
        public double random() {
            // The draw is uniform in [min, max); an open bound returns 0.
            if (_valMax != null && _valMin != null) {
                double range = _valMax.Value - _valMin.Value;
                return Rnd.NextDouble() * range + _valMin.Value;
            }
            return 0;
        }
    }
}
