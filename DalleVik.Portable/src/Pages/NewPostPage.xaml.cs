/*
 * Code-behind for a XAML-compiled page that gives its newPostList a NewPostDataTemplateSelector
 * the first time it appears without one.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPostPage : PageBase
    {
        public NewPostPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The null check keeps any template already set, from XAML or an earlier appearance,
            // instead of replacing it.
            if (newPostList.ItemTemplate == null)
            {
                newPostList.ItemTemplate = new NewPostDataTemplateSelector();
            }
        }
    }
}
