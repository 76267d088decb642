/*
 * Session payload with an optional AddressId, a push token and a list of notification topic
 * strings.
 */
using System.Collections.Generic;

namespace PriteTia.Models.DTO
{
    public class PutSessionRequest
    {
        public int? AddressId { get; set; }
        public string PushToken { get; set; }
        public List<string> NotificationTopics { get; set; }
    }
}
