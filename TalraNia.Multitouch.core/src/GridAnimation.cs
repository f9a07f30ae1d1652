/*
 * Abstract base for animations run on a TangibleGrid, holding the frame counts and exponential
 * easing curves its subclasses share, plus an optional callback field; each subclass supplies its
 * own Start.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TalraNia.Multitouch.core
{
    public abstract class GridAnimation
    {
        protected const double FramesCellToCellStart = 15;
        protected const double FramesCellToCellEnd = 15;
        protected const double FramesCellToCell = 10;
        protected const double FramesCellToCellBack = 25;
        protected const double FramesChildVisible = 10;
        
        /// <summary>
        /// With Exponent 5, EaseIn starts slowly and speeds up sharply near the end, while EaseOut
        /// below mirrors it.
        /// </summary>
        protected static EasingFunctionBase EasingCellToCellStart = new ExponentialEase() 
        { Exponent = 5,  EasingMode = EasingMode.EaseIn };  
        protected static EasingFunctionBase EasingCellToCellEnd = new ExponentialEase() 
        { Exponent = 5, EasingMode = EasingMode.EaseOut };
        /// <summary>
        /// Null here means an animation given this as its EasingFunction runs at constant speed.
        /// </summary>
        protected static EasingFunctionBase EasingCellToCell = null;
        protected static EasingFunctionBase EasingCellToCellBack = new ExponentialEase() 
        { Exponent = 5, EasingMode = EasingMode.EaseInOut };
        protected static EasingFunctionBase EasingChildVisible = new ExponentialEase() 
        { Exponent = 5, EasingMode = EasingMode.EaseInOut };
        
        public Action CallBackToEnd = null;

        public abstract void Start(TangibleGrid grid);
    }
}
