/*
 * Holds the files found under a UNC path for one application item. It also carries the packages
 * already uploaded for applications, the transform files and any error text.
 */
using System.Collections.Generic;

namespace WFM.Data.ViewModels
{
    public class FilesListinUncpath
    {
        public IEnumerable<UncFileProerties> FilesList { get; set; }
        public string ApplicationID { get; set; }
        public string AppItemId { get; set; }
        /// <summary>
        /// MiniorItemType is an int code.
        /// </summary>
        public int MiniorItemType { get; set; }
        public string UncPath { get; set; }
        public string MyProperty { get; set; }
        public IEnumerable<ASUploadPackage> FilesUploadedForApplications { get; set; }
        public string ErrorText { get; set; }

        public IEnumerable<TransformFile> TransformFiles { get; set; }

    }
}
