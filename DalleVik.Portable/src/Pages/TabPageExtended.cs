/*
 * Tabbed page that adds a selected background color, a bindable ShowLogo flag and the members
 * INavigablePage and IPageWithLogo require. The interface's Disappearing event and BindingContext
 * forward to the page's own members.
 */
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class TabPageExtended : TabbedPage, INavigablePage, IPageWithLogo
    {
        Color selectedBackgroundColor;

        /// <summary>
        /// Add and remove do nothing, so handlers attached here are dropped and never called.
        /// </summary>
        public event System.EventHandler PageAppearing {
			add { }
			remove { }
		}

        /// <summary>
        /// A plain field with change notification, not a bindable property; it starts as white.
        /// </summary>
        public Color SelectedBackgroundColor
        {
            get => selectedBackgroundColor;
            set
            {
                if (selectedBackgroundColor == value)
                {
                    return;
                }
                selectedBackgroundColor = value;
                OnPropertyChanged(nameof(SelectedBackgroundColor));
            }
        }

        public bool ShowLogo
        {
            get => (bool)GetValue(ShowLogoProperty);
            set
            {
                // Equal values return early, so no change notification is raised for them.
                if(ShowLogo == value)
                {
                    return;
                }

                SetValue(ShowLogoProperty, value);
                OnPropertyChanged(nameof(ShowLogo));
            }
        }

        public TabPageExtended()
        {
            selectedBackgroundColor = Color.White;
        }

        /// <summary>
        /// Defaults to false and binds two-way unless a binding says otherwise.
        /// </summary>
        public static BindableProperty ShowLogoProperty =
		BindableProperty.Create(nameof(ShowLogo), typeof(bool), typeof(TabPageExtended), default(bool), defaultBindingMode: BindingMode.TwoWay);


        event System.EventHandler INavigablePage.Disappearing
        {
            add => Disappearing += value;
            remove => Disappearing -= value;
        }

        object INavigablePage.BindingContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }
    }
}
