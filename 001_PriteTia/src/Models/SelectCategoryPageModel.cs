/*
 * List of categories to choose from, plus the id currently selected.
 */
namespace PriteTia.Models
{
    public class SelectCategoryPageModel
    {
        public ReportAProblem[] ReportAProblemCategories { get; set; }
        public int SelectedCategoryId { get; set; }
    }
}
