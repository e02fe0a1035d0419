/*
 * Holds one file found under a UNC path: a reference id, its name, its path and an import status.
 */
namespace WFM.Data.ViewModels
{
    public class UncFileProerties
    {
        public string ASIntRefId { get; set; }
        public string FineName { get; set; }
        public string FilePath { get; set; }
        public WFMEnums.FileImportStatus Status { get; set; }
    }
}
