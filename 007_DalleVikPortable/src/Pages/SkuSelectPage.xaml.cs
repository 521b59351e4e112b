using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Presenters;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Helpers;
using Plugin.Fingerprint;
using Rensaren.ConnectedVehicle.Contracts;
using DalleVik.RemoteOperations.Storage;
using DalleVik.Portable.Services;
using FFImageLoading.Forms;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkuSelectPage : PageBase
    {
        public SkuSelectPage()
        {
            // Builds the two-row grid; each transparent button covers its photo's cell and passes
            // AppSku.ORV or AppSku.SNO to SelectAppSkuCommand.
            InitializeComponent();
        }
    }
}
