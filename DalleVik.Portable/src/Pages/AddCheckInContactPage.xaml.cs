/*
 * Lets the user enter a check-in contact's first name, last name, phone number and email. When the
 * page appears it focuses the first input cell in the grid and chains the keyboard's Next key
 * through the cells. When it disappears it sets the app's Android soft-keyboard mode to pan.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCheckInContactPage : PageBase
    {
        private Grid TableView;
        private ProfileInputCell FirstNameCell;
        private ProfileInputCell LastNameCell;
        private ProfileInputCell PhoneNumberCell;
        private ProfileInputCell EmailCell;

        public AddCheckInContactPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Only direct children of the grid are searched, in child order, and nothing is
            // focused if the grid is null or holds no input cell.
            var children1 = TableView?.Children;
            var children2 = children1?.OfType<ProfileInputCell>();
            var FirstOpt = children2?.FirstOrDefault();
            ((Xamarin.Forms.VisualElement)FirstOpt)?.Focus();

            // Runs on every appearance and replaces the return commands set the last time.
            SetNavigateFieldCommand();
        }

        protected override void OnDisappearing()
        {
            var EditPageElement = App.Current.On<Xamarin.Forms.PlatformConfiguration.Android>();
            // This setting is app-wide on Android, so pages shown afterwards also use it.
            EditPageElement.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
        }

        void SetNavigateFieldCommand()
        {
            FirstNameCell.TextInput.ReturnType = ReturnType.Next;
            FirstNameCell.TextInput.ReturnCommand = new Command(() => LastNameCell.Focus());

            LastNameCell.TextInput.ReturnType = ReturnType.Next;
            LastNameCell.TextInput.ReturnCommand = new Command(() => PhoneNumberCell.Focus());

            // The email cell gets no return command, so the Next chain stops at the phone number.
            PhoneNumberCell.TextInput.ReturnType = ReturnType.Next;
            PhoneNumberCell.TextInput.ReturnCommand = new Command(() => EmailCell.Focus());
        }
    }
}
