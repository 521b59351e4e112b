/*
 * A grid row that pairs a title label with a text entry and exposes the entry's text and an
 * enabled flag as two-way bindable properties. The constructor makes this control the binding
 * context of both child views, so their XAML bindings resolve against these properties. Each
 * keystroke is copied into EntryTextProperty through the TextChanged handler.
 */
using System;

using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class EntryRow : Grid
    {
        public static readonly BindableProperty IsViewEnabledProperty =
            BindableProperty.Create(nameof(IsViewEnabled), typeof(bool), typeof(EntryRow), false, BindingMode.TwoWay);

        public static readonly BindableProperty EntryTextProperty =
            BindableProperty.Create(nameof(EntryText), typeof(string), typeof(EntryRow),
                string.Empty, BindingMode.TwoWay);

        public EntryRow(string title, string placeholder = "")
        {
            InitializeComponent();

            // Both bindings must point at this control before the title and placeholder are set.
            labelText.BindingContext = this;
            entryInput.BindingContext = this;

            labelText.Text = title;
            entryInput.Placeholder = placeholder;

            entryInput.TextChanged += EntryInput_TextChanged;
        }

        void EntryInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes the bindable property directly instead of going through the EntryText setter,
            // which bypasses its ordinal equality check.
            SetValue(EntryTextProperty, e.NewTextValue);
        }

        public bool IsViewEnabled
        {
            get { return (bool)GetValue(IsViewEnabledProperty); }
            set
            {
                // Returns early on an unchanged value, so no SetValue call or notification is
                // made.
                if (IsViewEnabled == value) { return; }
                SetValue(IsViewEnabledProperty, value);
                OnPropertyChanged();
            }
        }

        public string EntryText
        {
            get { return (string)GetValue(EntryTextProperty); }
            set
            {
                // The comparison is ordinal, so text that differs only in letter case still counts
                // as a change and is stored.
                if (string.Equals(EntryText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(EntryTextProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
