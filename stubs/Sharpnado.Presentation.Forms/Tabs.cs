// Stand-in for Sharpnado.Presentation.Forms tabs (TabItem/TabTextItem, TabHostView, ViewSwitcher) as plain Xamarin.Forms layouts.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    public abstract class TabItem : ContentView
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabItem), false);

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
    }

    /// <summary>
    /// Label and SelectedTabColor are only stored, so the item shows no text and no colour change.
    /// Sharpnado's TabTextItem, by contrast, draws its label and colours it when selected.
    /// </summary>
    public class TabTextItem : TabItem
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(TabTextItem));
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabTextItem), Color.Default);

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
    }

    public class TabHostView : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabHostView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TabHostView)b).UpdateSelection());

        public TabHostView()
        {
            ColumnSpacing = 0;
            Tabs.CollectionChanged += (s, e) =>
            {
                foreach (TabItem tab in e.NewItems ?? new TabItem[0])
                {
                    var index = Tabs.IndexOf(tab);
                    ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    tab.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedIndex = Tabs.IndexOf(tab)) });
                    Children.Add(tab, index, 0);
                }
                UpdateSelection();
            };
        }

        public ObservableCollection<TabItem> Tabs { get; } = new ObservableCollection<TabItem>();

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        void UpdateSelection()
        {
            for (var i = 0; i < Tabs.Count; i++)
                Tabs[i].IsSelected = i == SelectedIndex;
        }
    }

    public class ViewSwitcher : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(ViewSwitcher), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ViewSwitcher)b).UpdateVisibility());

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            UpdateVisibility();
        }

        void UpdateVisibility()
        {
            for (var i = 0; i < Children.Count; i++)
                Children[i].IsVisible = i == SelectedIndex;
        }
    }
}
