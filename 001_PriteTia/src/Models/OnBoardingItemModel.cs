/*
 * Content for one onboarding item: title, message, image resource name, icon code and an address
 * flag.
 */
namespace PriteTia.Models
{
    public class OnBoardingItemModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string ImageResourceName { get; set; }
        public bool IsAddress { get; set; }
        public string IconCode { get; set; }
    }
}
