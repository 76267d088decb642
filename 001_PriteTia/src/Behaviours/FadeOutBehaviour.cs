/*
 * Animates the opacity of the view this behaviour is attached to whenever its bindable IsVisible
 * value changes. The static change handler compares the old and new values, then calls FadeOut for
 * true or FadeIn for false. Each of these runs FadeTo for FADE_DURATION milliseconds. Both do
 * nothing while no view is attached.
 */
using System;
using PriteTia.Views.Touchables;
using Xamarin.Forms;

namespace PriteTia.Behaviours
{
    public class FadeOutBehaviour : BindableBehaviour<View>
    {
        /// <summary>
        /// Animation length in milliseconds, shared by both fade directions.
        /// </summary>
        private const int FADE_DURATION = 250;

        public static BindableProperty IsVisibleProperty =
            BindableProperty.CreateAttached(nameof(IsVisible),
                typeof(bool),
                typeof(FadeOutBehaviour),
                false,
                BindingMode.OneWay,
                propertyChanged: propertyChanged);

        public bool IsVisible
        {
            get => (bool) GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public async void FadeIn()
        {
            if (AssociatedObject != null)
                await AssociatedObject.FadeTo(1, FADE_DURATION);
        }

        public async void FadeOut()
        {
            if (AssociatedObject != null)
                await AssociatedObject.FadeTo(0, FADE_DURATION);
        }

        private static void propertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = bindable as FadeOutBehaviour;
            var newFadeValue = (bool) newValue;
            // Returns early when the value did not change, so setting the same value again starts
            // no animation.
            if (newFadeValue == (bool) oldValue)
                return;

            if (newFadeValue)
            {
                item.FadeOut();
            }
            else
            {
                item.FadeIn();
            }
        }
    }
}
