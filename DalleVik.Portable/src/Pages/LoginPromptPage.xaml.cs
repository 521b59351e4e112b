/*
 * Page code-behind whose constructor only builds the layout declared in its paired XAML file.
 */
namespace DalleVik.Portable.Pages
{
    public partial class LoginPromptPage : PageBase
    {
        public LoginPromptPage()
        {
            InitializeComponent();
        }
    }
}
