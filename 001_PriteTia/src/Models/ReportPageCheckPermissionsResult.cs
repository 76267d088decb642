/*
 * Result pair saying whether permission was granted and whether to save to the album.
 */
namespace PriteTia.Models
{
    public class ReportPageCheckPermissionsResult
    {
        public bool PermissionGranted { get; set; }
        public bool SaveToAlbum { get; set; }
    }
}
