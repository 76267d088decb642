using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia.Views
{
    /// <summary>
    /// One notification-history card: title, body and sent time. The page that shows it binds
    /// HistoryTap's command, because the card's binding context is the history item.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHistoryCell : ViewCell
    {
        public NotificationHistoryCell()
        {
            InitializeComponent();
        }
    }
}
