/*
 * Holds the title and body text shown on the home screen.
 */
namespace PriteTia.Models
{
    public class HomeScreenText
    {
        public string Title { get; set; }
        public string Content { get; set; }
    }
}
