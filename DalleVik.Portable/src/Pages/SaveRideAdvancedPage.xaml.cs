using DalleVik.Portable.PageModels;
using Xamarin.Forms;
namespace DalleVik.Portable.Pages
{
}
