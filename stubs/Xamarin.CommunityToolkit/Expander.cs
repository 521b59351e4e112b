// Stand-in for Xamarin.CommunityToolkit.UI.Views.Expander: a header that shows or hides its content when tapped.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Expander));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Expander));
        public static readonly BindableProperty ExpandAnimationEasingProperty = BindableProperty.Create(nameof(ExpandAnimationEasing), typeof(Easing), typeof(Expander));

        View templated;

        public Expander() => Spacing = 0;

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Easing ExpandAnimationEasing { get => (Easing)GetValue(ExpandAnimationEasingProperty); set => SetValue(ExpandAnimationEasingProperty, value); }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
                Children.Remove(oldHeader);
            if (newHeader == null)
                return;
            newHeader.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnHeaderTapped) });
            Children.Insert(0, newHeader);
        }

        void OnHeaderTapped()
        {
            if (!IsEnabled)
                return;
            IsExpanded = !IsExpanded;
            Command?.Execute(CommandParameter);
        }

        /// <summary>
        /// Content is added or removed at once, and ExpandAnimationEasing is never read; the
        /// toolkit's Expander animates the content's height instead.
        /// </summary>
        void UpdateContent()
        {
            for (var i = Children.Count - 1; i >= 0; i--)
                if (Children[i] != Header)
                    Children.RemoveAt(i);
            if (!IsExpanded)
                return;
            var body = Content ?? (ContentTemplate == null ? null : templated ?? (templated = (View)ContentTemplate.CreateContent()));
            if (body != null)
                Children.Add(body);
        }
    }
}
