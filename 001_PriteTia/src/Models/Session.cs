
/*
 * Session state holding an address id, push token, bin notification flag, topic strings, event
 * occurrence subscriptions as a jagged int array, and home info.
 */
namespace PriteTia.Models
{
    public class Session
    {
        public int AddressId { get; set; }
        public string PushToken { get; set; }
        public bool BinNotificationAvailable { get; set; }
        public string[] NotificationTopics { get; set; }
        public int[][] EventOccurrenceSubscriptions { get; set; }
        public HomeInfo HomeInfo { get; set; }
    }
}
