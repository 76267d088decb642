using System;
using Android.Content;
using AndroidX.Core.View;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using App = Android.App.Application;

[assembly: ExportRenderer(typeof(Frame), typeof(PriteTia.Droid.CustomRenderers.CustomCardViewRenderer))]

namespace PriteTia.Droid.CustomRenderers
{
    //Rounds corners for the native shadow caster for frame on Android
    public class CustomCardViewRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {

        //There are two required constructors to create a renderer
        protected CustomCardViewRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(Android.App.Application.Context)
        {
        }
        public CustomCardViewRenderer(Context context) : base(context) {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            // A detached renderer gets no new element, and then there is no shadow to set.
            if (e.NewElement?.HasShadow == true)
            {
                //Set shadow caster to view and control
                ViewCompat.SetElevation(this, 20);
                // Both the renderer and the inner card control get elevation 20, so the shadow
                // shows on either one.
                ViewCompat.SetElevation(Control, 20);
            }
        }
    }
}
