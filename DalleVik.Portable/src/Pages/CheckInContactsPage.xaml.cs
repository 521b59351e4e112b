/*
 * Code-behind for a page deriving from PageBase, whose interface comes entirely from its compiled
 * XAML markup.
 */
using System.Reactive;
using System.Reactive.Linq;
using DalleVik.Portable.Pages.CheckInContacts.Selector;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckInContactsPage : PageBase
    {
        public CheckInContactsPage()
        {
            // Builds the controls declared in the XAML; they stay null until this call runs.
            InitializeComponent();
        }
    }
}
