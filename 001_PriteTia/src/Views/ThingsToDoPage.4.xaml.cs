using FFImageLoading.Forms;
using PriteTia.Behaviours;
using PriteTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThingsToDoPage : BasePage<ThingsToDoViewModel>
    {
        private sealed partial class PictureTemplateLoader
        {
            /// <summary>
            /// Builds one picture cell: an image that fades while "IsLoading" is true, stacked
            /// above a spinner shown only during the same loading state.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    DownsampleToViewSize = true,
                    RetryCount = 2
                };
                image.SetBinding(CachedImage.SourceProperty, "ImageSource");
                // The height binding names an explicit source, so it reads from the element named
                // "Me" rather than the item's binding context; if no such name is found the source
                // is null.
                image.SetBinding(VisualElement.HeightRequestProperty, new Binding("BottomSheetPictureHeight", source: FindByName("Me")));
                image.SetBinding(CachedImage.FinishCommandProperty, "FinishCommand");

                var fadeOut = new FadeOutBehaviour();
                fadeOut.SetBinding(FadeOutBehaviour.IsVisibleProperty, "IsLoading");
                image.Behaviors.Add(fadeOut);

                layout.Children.Add(image);

                var loadingIndicator = new ActivityIndicator
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
                loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

                layout.Children.Add(loadingIndicator);

                return layout;
            }

            /// <summary>
            /// Returns the first match from the first bindable parent whose name scope holds the
            /// name, or null when none does; non-bindable parents are skipped.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
