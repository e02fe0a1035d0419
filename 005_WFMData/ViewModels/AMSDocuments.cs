/*
 * Holds one stored document row as plain properties: identity, parent link, type, raw bytes in
 * Content and upload details. Size and upload date are kept as strings rather than numbers or
 * dates.
 */
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{   
    public class AMSDocuments
    {
        public int DocumentID { get; set; }
        public string ApplicationID { get; set; }
        public string Name { get; set; }
        public int? ParentID { get; set; }
        public string MimeType { get; set; }
        public short IsDirectory { get; set; }
        public string Size { get; set; }
        public byte[] Content { get; set; }
        public int FileVersion { get; set; }
        public string UploadedBy { get; set; }
        public string UploadedDate { get; set; }
        public string upsize_ts { get; set; }
        public string UserName { get; set; }
    }

}
