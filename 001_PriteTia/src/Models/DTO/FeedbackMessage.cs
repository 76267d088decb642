/*
 * Plain data holder that pairs an email address with a feedback text.
 */
namespace PriteTia.Models.DTO
{
    public class FeedbackMessage
    {
        public string Email { get; set; }
        public string Message { get; set; }
    }
}
