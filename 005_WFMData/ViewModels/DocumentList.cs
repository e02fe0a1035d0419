/*
 * Describes one row of a document list: id as key, name, size, version, uploader, upload date as a
 * DateTime, and the file bytes tagged internal.
 */
using System;
using WFM.CommonHelper.DataAnotation;
using System.ComponentModel.DataAnnotations;

namespace WFM.Data.ViewModels
{   
    public class DocumentList
    {
        [Key]
        public int DocumentID { get; set; }
        [Name]
        public string Name { get; set; }
        public string Size { get; set; }
        public int FileVersion { get; set; }
        public string UploadedBy { get; set; }
        public DateTime UploadedDate { get; set; }
        [InternalField(false)]
        public byte[] FileContent { get; set; }
    }

}
