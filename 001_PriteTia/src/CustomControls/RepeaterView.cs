/*
 * Renders every item as a real child of the StackLayout, with no recycling. Populate throws away
 * all children and builds new ones. It runs when ItemsSource or ItemTemplate is set, and on every
 * CollectionChanged of an observable source. A single add therefore rebuilds the whole list.
 * OnItemsSourceChanged moves the CollectionChanged subscription from the old source to the new
 * one.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    /// <summary>
    /// A stack with one child per item of ItemsSource, built from ItemTemplate; a template that
    /// yields a ViewCell gives its View. The children are rebuilt whenever the items change.
    /// </summary>
    public class RepeaterView<T> : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView<T>),
                propertyChanged: (bindable, oldValue, newValue) => ((RepeaterView<T>)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView<T>),
                propertyChanged: (bindable, oldValue, newValue) => ((RepeaterView<T>)bindable).Populate());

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

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // Unsubscribing stops a replaced collection from rebuilding this view and from keeping
            // a reference to it.
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Populate();

        private void Populate()
        {
            // Children are cleared before the null checks, so a null source or template leaves the
            // stack empty.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                // A template that yields anything other than a ViewCell or a View throws
                // InvalidCastException here.
                var view = content is ViewCell cell ? cell.View : (View)content;
                // Each child gets its own item as BindingContext, in place of the one it would
                // inherit from the stack.
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
