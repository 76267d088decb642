// Stand-in for Plugin.CurrentActivity: holds the activity on top.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityHolder();

        private class CurrentActivityHolder : ICurrentActivity
        {
            /// <summary>
            /// Holds only what is assigned; nothing tracks activities.
            /// </summary>
            public Activity Activity { get; set; }
        }
    }
}
