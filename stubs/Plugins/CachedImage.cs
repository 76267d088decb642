// Stand-in for FFImageLoading.Forms CachedImage: a Forms view showing an ImageSource; FinishCommand runs once the image
// has loaded (here: as soon as a source is set, nothing is drawn).
using System.Windows.Input;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), propertyChanged: (b, o, n) => ((CachedImage)b).Loaded());

        public static readonly BindableProperty FinishCommandProperty =
            BindableProperty.Create(nameof(FinishCommand), typeof(ICommand), typeof(CachedImage), propertyChanged: (b, o, n) => ((CachedImage)b).Loaded());

        private ImageSource _loaded;

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ICommand FinishCommand
        {
            get => (ICommand)GetValue(FinishCommandProperty);
            set => SetValue(FinishCommandProperty, value);
        }

        public Aspect Aspect { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public int RetryCount { get; set; }

        /// <summary>Reports the source as loaded once, when both it and the command are there.</summary>
        private void Loaded()
        {
            var source = Source;
            if (source == null || source == _loaded || FinishCommand == null)
            {
                return;
            }
            _loaded = source;
            if (FinishCommand.CanExecute(null))
            {
                FinishCommand.Execute(null);
            }
        }
    }
}
