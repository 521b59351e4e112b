/*
 * Adds nothing to PageModelBase beyond an empty public constructor.
 */
namespace DalleVik.Portable.PageModels
{
    public class ButtonTestPageModel : PageModelBase
    {
        public ButtonTestPageModel()
        {
        }
    }
}
