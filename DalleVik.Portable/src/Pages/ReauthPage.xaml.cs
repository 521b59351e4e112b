/*
 * Code-behind for a XAML page derived from PageBase; its constructor only builds the XAML-declared
 * interface.
 */
using System.Runtime.CompilerServices;
using DalleVik.Portable.Models.Reauth;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class ReauthPage : PageBase
  {
    public ReauthPage ()
    {
      // Creates the controls declared in the page's XAML, which the XamlCompilation attribute
      // compiles at build time.
      InitializeComponent ();
    }
  }
}
