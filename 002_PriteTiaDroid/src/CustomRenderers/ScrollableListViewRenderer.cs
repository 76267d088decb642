/*
 * Renders ScrollableListView and smoothly scrolls the native list back to its first row whenever
 * the shared control raises EventScrollToTop.
 */
using Android.Content;
using Android.Widget;
using PriteTia.CustomControls;
using System;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ScrollableListView), typeof(PriteTia.Droid.CustomRenderers.ScrollableListViewRenderer))]

namespace PriteTia.Droid.CustomRenderers
{
    public class ScrollableListViewRenderer :ListViewRenderer
    {
        public ScrollableListViewRenderer(Context ctx) : base(ctx)
        {

        }

        private ScrollableListView _previousView;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);
            // Unsubscribing from the previous element first stops a swapped-out list from still
            // driving this renderer's native list.
            if (_previousView != null)
            {
                _previousView.EventScrollToTop -= OnScrollToTop;
            }
            
            var scrollableView = (ScrollableListView)Element;
            // This is stored even when it is null, so after a detach there is nothing left to
            // unsubscribe on the next change.
            _previousView = scrollableView;
            if (scrollableView == null)
                return;

            scrollableView.EventScrollToTop += OnScrollToTop;
        }

        public void OnScrollToTop(object sender, EventArgs eventArgs)
        {
            // Position 0 with offset 0 puts the first row flush with the top edge. Nothing happens
            // if the native list is gone.
            Control?.SmoothScrollToPositionFromTop(0, 0);
        }
    }
}
