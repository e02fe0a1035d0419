/*
 * Holds an application id, a download-type flag and a download location.
 */
namespace WFM.Data.ViewModels 
{
    public class DownloadableFiles
    {
        public string Appid { get; set; }

        public bool DownLoadableType { get; set; }

        public string DownloadLocation { get; set; }
    }
}
