using Rensaren.Mobile.Hybrids.Pages;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using DalleVik.Portable.Logging;
namespace DalleVik.Portable.Pages
{
}
