using System.Linq.Expressions;
using System.Reactive.Linq;
using DalleVik.Portable.Controls.Views;
using DalleVik.Portable.EventTrackingManager;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages.Support;
using DalleVik.Portable.Utils;
using Xamarin.Essentials;

namespace DalleVik.Portable.Pages
{
    public partial class HomePage : TabPageBase
    {
    }
}
