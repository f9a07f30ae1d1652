/*
 * The integer counterpart of the numeric editor: it holds a nullable int in DataContext and clamps
 * it to MinValue and MaxValue on each assignment.
 */
using System.Linq.Expressions;

namespace TalraNia.util
{
    public class CntInteger : CntNumber
    {
        #region 変数

        private int _MinValue = int.MinValue;
        private int _MaxValue = int.MaxValue;
        private int _StepValue = 1;
        
        #endregion
        #region プロパティ定義

        public int? Value
        {
            // Any DataContext that is not an int reads as null rather than throwing.
            get { return DataContext as int?; }
            set
            {
                if (value > MaxValue && value.HasValue) value = MaxValue;
                if (value < MinValue && value.HasValue) value = MinValue;
                DataContext = value;
            }
        }

        public int MinValue
        {
            get { return _MinValue; }
            set { _MinValue = value; NotifyPropertyChanged("MinValue"); }
        }
        public int MaxValue
        {
            get { return _MaxValue; }
            set { _MaxValue = value; NotifyPropertyChanged("MaxValue"); }
        }
        public int StepValue
        {
            get { return _StepValue; }
            set { _StepValue = value; NotifyPropertyChanged("StepValue"); }
        }

        #endregion
        #region 値変更

        protected override void IncrementValue()
        {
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
            // The scaled delta is truncated toward zero, so delta 0.5 with step 1 changes nothing
            // and delta -2.7 subtracts 2.
            Value = Value + (int)(delta * StepValue);
        }

        protected override bool SetValueString(string strValue)
        {
            if (string.IsNullOrWhiteSpace(strValue))
            {
                // Blank text sets Value to 0, still clamped, but returns false.
                Value = 0;
                return false;
            }

            int d;
            // Parses with the current culture and integer style, so text such as "1.5" is rejected
            // and Value is left as it was.
            if (int.TryParse(strValue, out d))
            {
                Value = d;
                return true;
            }
            return false;
        }
        protected override string GetValueString()
        {
            // A null Value yields an empty string.
            return Value.ToString();
        }

        #endregion
    }
}
