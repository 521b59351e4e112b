/*
 * A page model that adds nothing to PageModelBase. Its constructor is empty and it declares no
 * members, so all of its behaviour is inherited.
 */
using Newtonsoft.Json;
using Splat;
using Xamarin;
using Xamarin.Forms;
using DalleVik.Portable.Pages;
using Akavache;
using System.Reactive.Linq;

namespace DalleVik.Portable.PageModels
{
    public class ElectricVehicleConnectLinkPageModel : PageModelBase
    {
        public ElectricVehicleConnectLinkPageModel()
        {
        
        }
    }
}
