using PriteTia.ViewModels;
using Android.Content;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PriteTia.CustomControls.ReportEntry), typeof(PriteTia.Droid.CustomRenderers.ReportEntryRenderer))]

namespace PriteTia.Droid.CustomRenderers
{
    //Custom Renderer to handle the outlining and background colour of the report screen entry fields
    public class ReportEntryRenderer : EntryRenderer
    {
        public ReportEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            // Element is null once the renderer is detached.
            if (Element?.BindingContext is ReportPageViewModel vm)
            {
                // Only the first ReportPageViewModel found is kept. Later binding contexts do not
                // replace it.
                _viewModel ??= vm;
            }

            // A transparent background removes the default underline so the entry matches the
            // report form.
            Control?.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }

        private ReportPageViewModel _viewModel;
    }
}
