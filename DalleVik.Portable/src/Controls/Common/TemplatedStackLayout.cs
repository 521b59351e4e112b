/*
 * Shows one view per item of a bindable collection by creating a data template for each item and
 * stacking the results in a fresh StackLayout with the given orientation and spacing. Replacing
 * ItemsSource moves the CollectionChanged subscription from the old collection to the new one. Any
 * change notification rebuilds the whole layout rather than patching it. ItemTemplate, Orientation
 * and Spacing are read only at rebuild time, so setting them alone does not redraw.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.Common
{
	public class TemplatedStackLayout : ContentView
	{
        public static readonly BindableProperty ItemsSourceProperty =
       BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TemplatedStackLayout), null, BindingMode.OneWay, null,
         (bindable, oldValue, newValue) => ((TemplatedStackLayout)bindable).OnItemsSourceChanged(oldValue, newValue));

        public static readonly BindableProperty ItemTemplateProperty =
           BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TemplatedStackLayout), null);

        public static readonly BindableProperty OrientationProperty =
        BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(TemplatedStackLayout), StackOrientation.Vertical);

        public static readonly BindableProperty SpacingProperty =
         BindableProperty.Create(nameof(Spacing), typeof(double), typeof(TemplatedStackLayout), StackLayout.SpacingProperty.DefaultValue);

        public IEnumerable ItemsSource
	    {
	        get => (IEnumerable)GetValue(ItemsSourceProperty);
	        set => SetValue(ItemsSourceProperty, value);
	    }

	    public DataTemplate ItemTemplate
	    {
	        get => (DataTemplate)GetValue(ItemTemplateProperty);
	        set => SetValue(ItemTemplateProperty, value);
	    }

	    public StackOrientation Orientation
	    {
	        get => (StackOrientation)GetValue(OrientationProperty);
	        set => SetValue(OrientationProperty, value);
	    }

	    public double Spacing
	    {
	        get => (double)GetValue(SpacingProperty);
	        set => SetValue(SpacingProperty, value);
	    }

	    /// <summary>
	    /// Unsubscribing first stops a replaced collection from still triggering rebuilds. A plain
	    /// IEnumerable is built once and gets no live updates.
	    /// </summary>
	    void OnItemsSourceChanged(object oldValue, object newValue)
	    {
	        if (oldValue is INotifyCollectionChanged oldCollection)
	        {
	            oldCollection.CollectionChanged -= OnCollectionChanged;
	        }
	        if (newValue is INotifyCollectionChanged newCollection)
	        {
	            newCollection.CollectionChanged += OnCollectionChanged;
	        }
	        CreateContent();
	    }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateContent();
        }

        void CreateContent()
	    {
            // Both values must be set. If ItemsSource arrives before ItemTemplate, this clears the
            // content, and nothing rebuilds until ItemsSource is set again or raises a change.
            if (ItemTemplate == null || ItemsSource == null)
            {
                Content = null;
                return;
            }

	        var layout = new StackLayout
	        {
	            Orientation = Orientation,
                Padding = 0,
                Margin = 0,
	            Spacing = Spacing
	        };
	        foreach (var i in ItemsSource)
	        {
                // The template must produce a View; a template that yields a cell or another type
                // throws at this cast.
                View view = (View)ItemTemplate.CreateContent();
                if (view is BindableObject bindable)
                    bindable.BindingContext = i;

	            // Each item gets its own view with that item as binding context, so three items
	            // give three children in source order.
	            if (view != null)
	            {
                    view.BindingContext = i;
	                layout.Children.Add(view);
	            }
	                
	        }

	        Content = layout;
		}
	}
}
