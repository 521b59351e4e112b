/*
 * Carries one visibility flag, fixed at construction by a private setter.
 */
namespace DalleVik.Portable
{
    public class IsResizablePanelVisibleMessage
    {
        public IsResizablePanelVisibleMessage(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }
}
