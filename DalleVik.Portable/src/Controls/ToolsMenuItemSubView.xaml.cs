using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DalleVik.Portable.Controls
{
    public partial class ToolsMenuItemSubView : global::Xamarin.Forms.StackLayout
    {
        public ToolsMenuItemSubView ()
        {
            InitializeComponent ();
        }
        
        public bool IsToggled {
            get {
                return (bool)GetValue (IsToggledProperty);
            }
            set {
                if (IsToggled != value) {
                    SetValue (IsToggledProperty, value);
                    OnPropertyChanged ("IsToggled");
                }
            }
        }
        
      
        public static readonly BindableProperty TitleProperty = BindableProperty.Create ("Title", typeof(string), typeof(ToolsMenuItemSubView), string.Empty, BindingMode.TwoWay, propertyChanged: null);
        
        public ICommand ToggledCommand {

            get {
                return (ICommand)GetValue (ToggledCommandProperty);
            }
            set {
                if (!Object.Equals (ToggledCommand, value)) {
                    SetValue (ToggledCommandProperty, value);
                    OnPropertyChanged ("ToggledCommand");
                }
            }
        }
        
      
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create ("IsToggled", typeof(bool), typeof(ToolsMenuItemSubView), false, BindingMode.TwoWay, propertyChanged: null);
        public string Title {

            get {
                return (string)GetValue (TitleProperty);
            }
            set {
                if (!string.Equals (Title, value, StringComparison.Ordinal)) {
                    SetValue (TitleProperty, value);
                    OnPropertyChanged ("Title");
                }
            }
        }
        
      
        public static readonly BindableProperty ToggledCommandProperty = BindableProperty.Create ("ToggledCommand", typeof(ICommand), typeof(ToolsMenuItemSubView), null, BindingMode.TwoWay, propertyChanged: null);
    }
}
