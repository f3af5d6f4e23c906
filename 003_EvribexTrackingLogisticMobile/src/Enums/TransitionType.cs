namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    public enum TransitionType
    {
        /// <summary>
        /// None is -1 so that Default stays at zero.
        /// </summary>
        None = -1,
        Default = 0,
        Fade,
        Flip,
        Scale,
        SlideFromLeft,
        SlideFromRight,
        SlideFromTop,
        SlideFromBottom
    }
}
