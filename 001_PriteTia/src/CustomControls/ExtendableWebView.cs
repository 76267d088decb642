/*
 * Adds three bindable properties to WebView and, when AutoSize is on, resets HeightRequest to a
 * small fixed value just before Source changes. CheckNavigation and IsScrollable are only stored
 * here, and the code shown does not read them.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriteTia.CustomControls
{
    public class ExtendableWebView : WebView
    {
        public static readonly BindableProperty CheckNavigationProperty = BindableProperty.Create(
            propertyName: nameof(CheckNavigation),
            returnType: typeof(Func<string, bool>),
            defaultValue: default,
            declaringType: typeof(ExtendableWebView));

        public Func<string, bool> CheckNavigation
        {
            get => (Func<string, bool>)GetValue(CheckNavigationProperty);
            set => SetValue(CheckNavigationProperty, value);
        }

        /// <summary>
        /// True by default, so the height reset below happens unless it is turned off.
        /// </summary>
        public static readonly BindableProperty AutoSizeProperty = BindableProperty.Create(
            propertyName: nameof(AutoSize),
            defaultValue: true,
            returnType: typeof(bool),
            declaringType: typeof(ExtendableWebView));

        public bool AutoSize
        {
            get => (bool)GetValue(AutoSizeProperty);
            set => SetValue(AutoSizeProperty, value);
        }

        public static readonly BindableProperty IsScrollableProperty = BindableProperty.Create(
            propertyName: nameof(IsScrollable),
            defaultValue: false,
            returnType: typeof(bool),
            declaringType: typeof(ExtendableWebView));

        public bool IsScrollable
        {
            get => (bool)GetValue(IsScrollableProperty);
            set => SetValue(IsScrollableProperty, value);
        }

        protected override void OnPropertyChanging(string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);

            // OnPropertyChanging runs before the new Source is stored, so the height is shrunk
            // ahead of each load: 40 on iOS, 10 on other platforms. With AutoSize false, any
            // HeightRequest set elsewhere is kept.
            if (propertyName == nameof(Source) && AutoSize)
                HeightRequest = DeviceInfo.Platform == DevicePlatform.iOS ? 40 : 10;
        }
    }
}
