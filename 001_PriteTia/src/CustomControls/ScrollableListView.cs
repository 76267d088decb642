using System;
using Xamarin.Forms;

namespace PriteTia.CustomControls {
	public class ScrollableListView : ListView {
		/// <summary>
		/// Creates a new instance of the <see cref="ScrollableListView"/> class.
		/// </summary>
		public ScrollableListView () : base(ListViewCachingStrategy.RecycleElement) {}

		public event EventHandler EventScrollToTop;

		/// <summary>
		/// Does not scroll by itself; it only raises EventScrollToTop, and does nothing without a
		/// subscriber.
		/// </summary>
		public void ScrollToTop () {
			EventScrollToTop?.Invoke(this, EventArgs.Empty);
		}
	}
}
