/*
 * Keeps separator views, made from ItemTemplate, between the visible children of a StackLayout. It
 * listens for children being added or removed and for each child's IsVisible changes. Every change
 * rebuilds all separators from scratch: the old ones are removed, and a new one is inserted before
 * each visible child after the first.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    /// <summary>
    /// Puts a view made from ItemTemplate between each two visible children of a StackLayout, and
    /// redoes it when a child is added, removed, shown or hidden.
    /// </summary>
    public class DynamicViewBetweenChildrenBehavior : BehaviorBase<StackLayout>
    {
        /// <summary>
        /// Separators this behavior inserted. They are layout children too, so OnChildrenChanged
        /// uses this list to ignore them.
        /// </summary>
        private readonly List<View> separators = new List<View>();
        /// <summary>
        /// Set during Update so that the child events raised by its own inserts and removes do not
        /// start a nested rebuild.
        /// </summary>
        private bool updating;

        public DataTemplate ItemTemplate { get; set; }

        protected override void OnAttachedTo(StackLayout bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ChildAdded += OnChildrenChanged;
            bindable.ChildRemoved += OnChildrenChanged;
            foreach (var child in bindable.Children)
                child.PropertyChanged += OnChildPropertyChanged;
            Update(bindable);
        }

        protected override void OnDetachingFrom(StackLayout bindable)
        {
            bindable.ChildAdded -= OnChildrenChanged;
            bindable.ChildRemoved -= OnChildrenChanged;
            foreach (var child in bindable.Children)
                child.PropertyChanged -= OnChildPropertyChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnChildrenChanged(object sender, ElementEventArgs e)
        {
            if (separators.Contains(e.Element))
                return;
            if (e.Element is View view)
            {
                // Unsubscribing first keeps a re-added view from being subscribed twice. The
                // handler is attached again only while the view still has a parent.
                view.PropertyChanged -= OnChildPropertyChanged;
                if (view.Parent != null)
                    view.PropertyChanged += OnChildPropertyChanged;
            }
            Update((StackLayout)sender);
        }

        private void OnChildPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName && ((View)sender).Parent is StackLayout layout)
                Update(layout);
        }

        private void Update(StackLayout layout)
        {
            if (updating || ((Xamarin.Forms.Internals.IDataTemplate)ItemTemplate)?.LoadTemplate == null) // none, or an empty <DataTemplate />
                return;
            updating = true;
            foreach (var separator in separators)
                layout.Children.Remove(separator);
            separators.Clear();
            var visible = layout.Children.Where(c => c.IsVisible).ToList();
            // Starting at 1 gives one separator fewer than there are visible children: 3 visible
            // children get 2 separators, and 0 or 1 get none.
            for (var i = 1; i < visible.Count; i++)
            {
                // Template content that is not a View adds no separator for that position.
                if (!(ItemTemplate.CreateContent() is View separator))
                    continue;
                separators.Add(separator);
                // The index is looked up after the earlier inserts, so each separator lands
                // directly before its visible child. Hidden children between A and B end up before
                // the separator: A, hidden, separator, B.
                layout.Children.Insert(layout.Children.IndexOf(visible[i]), separator);
            }
            updating = false;
        }
    }
}
