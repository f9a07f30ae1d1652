/*
 * Integer range with optional bounds, where the setters swap values to keep min at or below max.
 * center and range read and move the midpoint and half-width, and the helpers test membership,
 * score closeness and pick random values. Derived values use integer division and casts, so they
 * are truncated.
 */
using System;

namespace TalraNia.util {
    public struct IntegerRange {
        private System.Nullable<int> _valMax;
        private System.Nullable<int> _valMin;
        public System.Nullable<int> valMax {
            get { return _valMax; } 
            set {
                // A maximum at or below the current minimum swaps in as the new minimum.
                if (value != null && _valMin != null && _valMin >= value) {
                    _valMax = _valMin;
                    _valMin = value;
                    return;
                }
                _valMax = value;
            }
        }
        public System.Nullable<int> valMin {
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
        public System.Nullable<int> center {
            get {
                return _valMax != null && _valMin != null ? _valMin + range : null; 
            }
            set {
                if (_valMax == null && _valMin == null) {
                    _valMax = value;
                    _valMin = value;
                    return;
                }
                // With only a minimum set, min 10 and center 7 give valCenter -3. That moves 10
                // into max, and range 3 then puts min at 4.
                if (_valMax == null) {
                    int valCenter = value.Value - _valMin.Value;
                    if (valCenter < 0) {
                        _valMax = _valMin;
                        _valMin = null;
                    }
                    range = Math.Abs(valCenter);
                   
                    return; 
                }
                if (_valMin == null) {
                    int valCenter = _valMax.Value - value.Value;
                    if (valCenter < 0) {
                        _valMin = _valMax;
                        _valMax = null;
                    }
                    range = Math.Abs(valCenter);
                    return;
                }
                // Because range is truncated, odd widths shrink: min 0, max 5 and center 10 give
                // min 8 and max 12.
                int rValue = range.Value;
                _valMin = value.Value - rValue;
                _valMax = value.Value + rValue;
            }
        }
        public System.Nullable<int> range {
            get { 
                // Integer division truncates, so min 0 and max 5 give range 2 and center 2.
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
                // The truncated center is used here, so min 0 and max 5 with range 2 become min 0
                // and max 4.
                int nCenter = center.Value;
                _valMin = nCenter - value;
                _valMax = nCenter + value;
            }
        
        }
        public IntegerRange(System.Nullable<int> valMin, System.Nullable<int> valMax)
            : this() {
            this.valMax = valMax;
            this.valMin = valMin;
        }
        public bool isInRange(int val) {
            return (valMax == null || val <= valMax.Value)
            && (valMin == null || val >= valMin.Value);
        }
        /// <summary>
        /// Results are truncated toward zero. An open maximum gives 0 below max and 1 at max, and
        /// values above max are clamped to int.MaxValue. An open minimum gives -1 at min and 0
        /// above it. With both bounds, min 0 and max 10 give 0 at 9, 1 at 10 and 2 at 15.
        /// </summary>
        public System.Nullable<int> dist(int val) {
            if (_valMax == null && _valMin == null)
                return null;
            if (_valMax == null)
                return (int)-Math.Exp((_valMin.Value - val));
            if (_valMin == null)
                return (int)Math.Min(Math.Exp(val - _valMax.Value), int.MaxValue);
            return (int)FuncSpezzata.GetLinearValue(val, _valMin.Value, -1, _valMax.Value, 1);
        }
        private static Random Rnd = new Random();
        public int random() {
            if (_valMax != null && _valMin != null) {
                // Random.Next excludes its upper bound, so max is never drawn unless min equals
                // max; an open bound returns 0.
                return Rnd.Next(_valMin.Value, _valMax.Value);
            }
            return 0;
        }
    }
}
