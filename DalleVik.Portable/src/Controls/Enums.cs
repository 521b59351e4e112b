/*
 * Holds value sets shared by the UI controls, covering drawer motion and its transitional states,
 * segment position, button styling, view load state, table separators, gradient direction and
 * widget mode. No member has an explicit number, so each value is its position, and reordering
 * members changes their numeric values.
 */
namespace DalleVik.Portable.Controls
{
    public enum DrawerAnimationType
    {
        Slide,
        Expand
    }

    /// <summary>
    /// Includes in-between states for an animated drawer.
    /// </summary>
    public enum DrawerStatus
    {
        Closed,
        Closing,
        Opened,
        Opening
    }

    public enum SegmentType
    {
        SegmentLeft,
        SegmentMiddle,
        SegmentRight,
    }

    public enum SkuButtonColorType
    {
        /// <summary>
        /// Being first, None is 0 and so is the default for an unset field of this type.
        /// </summary>
        None,
        DefaultWhite,
        SkuColor,
        ThemedWhite,
    }

    public enum SkuButtonIconSize
    {
        Smaller,
        Default,
    }

    public enum SkuButtonIconType
    {
        None,
        Left,
        Right,
        Top,
        TopLargeIcon,
        CenterNoText,
    }

    public enum SkuButtonToggleType
    {
        None,
        ToggleNoAnimation,
        ToggleWithAnimation,
    }

    /// <summary>
    /// Load state of a view.
    /// </summary>
    public enum AyvriState
    {
        /// <summary>
        /// Unknown is 0, so an unassigned state reads as Unknown rather than Ready.
        /// </summary>
        Unknown,
        Ready,
        Loading,
        Error,
    }

    public enum CustomTableViewSeparatorType
    {
        None,
        DefaultMargin,
        FullScreen,
    }

    /// <summary>
    /// Direction of a gradient fill; None means no direction.
    /// </summary>
    public enum GradientDirection
    {
        None,
        BottomToTop,
        LeftToRight,
        RightToLeft,
        TopToBottom
    }

    public enum UpcomingServiceWidgetMode
    {
        Label,
        Picker
    }
}
