using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public class GuestPage : ContentPage, Splat.IEnableLogger
    {
        StackLayout content;

        public GuestPage()
        {
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Later appearances reattach the layout that was already built instead of creating it
            // again, so the button and its binding are made once.
            if (content != null)
            {
                Content = content;
                return;
            }
            content = new StackLayout();
            Button signFormButton = new Button
            {
                Text = "Sign In / Sign Up"
            };
            // The binding path comes from the expression and resolves against the page's
            // BindingContext, so the button is wired to SignUpSignInCommand once a GuestPageModel
            // is assigned.
            signFormButton.SetBinding<PageModels.GuestPageModel>(Button.CommandProperty, pageModel => pageModel.SignUpSignInCommand);
            content.Children.Add(signFormButton);
            Content = content;
            return;
        }

	}
}
