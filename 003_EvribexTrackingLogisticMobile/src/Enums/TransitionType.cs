/*
 * Lists page transition animations: None is -1, Default is 0, and Fade onward count up from 1. The
 * trailing aliases reuse these values and compare equal to their targets.
 */
namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    public enum TransitionType
    {
        /// <summary>
        /// An unset TransitionType is 0, which is Default, not None.
        /// </summary>
        None = -1,
        Default = 0,
        Fade,
        Flip,
        Scale,
        SlideFromLeft,
        SlideFromRight,
        SlideFromTop,
        SlideFromBottom,

        // The callers' names for these animations.
        Root = Default,
        Reset = Default,
        DynamicPropertiesAndMainMenu = Fade,
        CarouselLeft = SlideFromLeft,
        FromRightTransition = SlideFromRight,
        SlideLeftIn = SlideFromRight,
        Dismiss = SlideFromTop,
        ModalSlideDown = SlideFromTop,
        Modal = SlideFromBottom,
        ModalAnimated = SlideFromBottom
    }
}
