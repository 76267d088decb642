/*
 * Session update payload in which AddressId is nullable and may be left without a value.
 */
namespace PriteTia.Models.DTO
{
    public class PatchSessionRequest
    {
        public int? AddressId { get; set; }
        public string PushToken { get; set; }
    }
}
