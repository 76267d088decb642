/*
 * Renders ReportEditor controls by copying the element's placeholder text and colour onto the
 * native EditText hint and clearing its background.
 */
using PriteTia.CustomControls;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using EditText = Android.Widget.EditText;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ReportEditor), typeof(PriteTia.Droid.CustomRenderers.ReportEditorRenderer))]

namespace PriteTia.Droid.CustomRenderers
{
    //Custom Renderer to handle the outlining and background colour of the report page editor
    public class ReportEditorRenderer : EditorRenderer
    {
        public ReportEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);
            // Element is null once the renderer is detached, and then there is nothing to style.
            if (Element == null)
                return;

            // The cast holds because the export registration uses this renderer only for
            // ReportEditor.
            ReportEditor reportEditor = (ReportEditor)Element;

            if (Control != null)
            {
                Control.Hint = reportEditor.Placeholder;
                Control.SetHintTextColor(reportEditor.PlaceholderColor.ToAndroid());
                // Replacing the background with a plain transparent colour also removes the
                // default EditText background drawable and its underline.
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
