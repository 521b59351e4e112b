/*
 * Xamarin.Forms page that takes its page model through the constructor, builds its XAML-defined
 * view, then binds that view to the model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteOpsDebugPage : PageBase
    {
        private RemoteOpsDebugPageModel pageModel;

        public RemoteOpsDebugPage(RemoteOpsDebugPageModel pageModel)
        {
            this.pageModel = pageModel;

            InitializeComponent();

            // Set after InitializeComponent, so the XAML-declared bindings resolve against this
            // model.
            BindingContext = pageModel;
        }
    }
}
