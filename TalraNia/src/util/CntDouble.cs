/*
 * A numeric editor for a nullable double stored directly in DataContext, clamped to MinValue and
 * MaxValue on every assignment. Step changes, delta changes and typed text all go through the
 * Value setter, and GetValueString renders the value back using FormatValue.
 */
using System.Linq.Expressions;
using System.Globalization;

namespace TalraNia.util
{
    public class CntDouble : CntNumber
    {
        #region 変数

        private double _MinValue = double.MinValue;
        private double _MaxValue = double.MaxValue;
        private double _StepValue = 0.1;
        private string _FormatValue = "0.0";

        #endregion
        #region プロパティ定義

        /// <summary>
        /// DataContext must hold a double or null, because the unboxing cast throws for any other
        /// type. Null passes the clamps unchanged.
        /// </summary>
        public double? Value
        {
            get { return (double?)DataContext; }
            set
            {
                if (value > MaxValue && value.HasValue) value = MaxValue;
                if (value < MinValue && value.HasValue) value = MinValue;
                DataContext = value;
            }
        }

        /// <summary>
        /// Changing a limit does not re-clamp the current Value.
        /// </summary>
        public double MinValue
        {
            get { return _MinValue; }
            set { _MinValue = value; NotifyPropertyChanged("MinValue"); }
        }
        public double MaxValue
        {
            get { return _MaxValue; }
            set { _MaxValue = value; NotifyPropertyChanged("MaxValue"); }
        }
        public double StepValue
        {
            get { return _StepValue; }
            set { _StepValue = value; NotifyPropertyChanged("StepValue"); }
        }
        public string FormatValue
        {
            get { return _FormatValue; }
            set { _FormatValue = value; NotifyPropertyChanged("FormatValue"); }
        }

        #endregion
        #region 値変更

        protected override void IncrementValue()
        {
            // A null Value stays null. With Value 0.95, step 0.1 and MaxValue 1.0, the result 1.05
            // clamps to 1.0.
            Value = Value + StepValue;
            base.IncrementValue();
        }
        protected override void DecrementValue()
        {
            Value = Value - StepValue;
            base.DecrementValue();
        }
        protected override void ChangeValue(double delta)
        {
            base.ChangeValue(delta);
            // Delta scales the step, so delta 3 with step 0.1 adds 0.3.
            Value = Value + delta * StepValue;
        }

        protected override bool SetValueString(string strValue)
        {
            // Blank text resets Value to 0, still clamped, yet reports failure. Unparsable text
            // leaves Value untouched.
            if (string.IsNullOrWhiteSpace(strValue))
            {
                Value = 0;
                return false;
            }

            double d;
            // With the invariant culture, "1.5" and "2e3" parse but "1,5" does not.
            if (double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                Value = d;
                return true;
            }
            return false;
        }
        protected override string GetValueString()
        {
            // With format "0.0", 3.14159 becomes "3.1"; a null Value yields an empty string.
            return string.Format(CultureInfo.InvariantCulture, "{0:" + FormatValue + "}", Value);
        }

        #endregion
    }
}
