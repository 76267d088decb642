/*
 * Viewer result saying whether to delete an image and at which index.
 */
namespace PriteTia.Models
{
    public class ViewImageResultModel
    {
        public bool ShouldDeleteImage { get; set; }
        public int DeleteImageIndex { get; set; }
    }
}
