using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using Rensaren.Mobile.Hybrids.Pages;
using Rensaren.Mobile.Hybrids.Helpers.Extensions;
using Xamarin.Forms;
using System.Ex.Extensions;
using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
using DalleVik.Portable.PageModels;
using Rensaren.Mobile.Git.Hybrids.Resx;

namespace DalleVik.Portable.Pages
{
}
