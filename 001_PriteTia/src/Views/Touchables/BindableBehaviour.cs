using System;
using Xamarin.Forms;

namespace PriteTia.Views.Touchables
{
    /// <summary>
    /// A behaviour that knows the view it is attached to and shares that view's binding context,
    /// so its own bindable properties can bind to the view's item.
    /// </summary>
    public class BindableBehaviour<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnAssociatedObjectBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnAssociatedObjectBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnAssociatedObjectBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
