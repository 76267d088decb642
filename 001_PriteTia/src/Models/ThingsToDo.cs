/*
 * One things-to-do category with an id, label, display order, and icon name and colour strings.
 */
namespace PriteTia.Models
{
    public class ThingsToDo
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public int Order { get; set; }
        public string IconColour { get; set; }
        public string IconName { get; set; }
    }
}
