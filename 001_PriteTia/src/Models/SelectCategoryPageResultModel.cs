/*
 * Selection result holding the chosen category label and id, plus an IsCategory flag.
 */
namespace PriteTia.Models
{
    public class SelectCategoryPageResultModel
    {
        public string SelectedCategoryLabel { get; set; }
        public int SelectedCategoryId { get; set; }
        public bool IsCategory { get; set; }
    }
}
