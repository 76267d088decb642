/*
 * One attachment, made of raw file bytes plus the file name.
 */
namespace PriteTia.Models
{
    public class ReportFiles
    {
        public byte[] File { get; set; }

        public string FileName { get; set; }
    }
}
