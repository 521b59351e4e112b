using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
}
