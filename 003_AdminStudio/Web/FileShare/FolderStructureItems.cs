namespace AdminStudio.Web.FileShare
{
    /// <summary>
    /// Items that the appSetting UploadFolderStructure may name (separated by backslashes, joined by "_", optionally
    /// limited in length) to build a request's upload folder below the file share root.
    /// </summary>
    public enum FolderStructureItems
    {
        /// <summary>Service provider company name.</summary>
        SPC,
        /// <summary>Customer company name.</summary>
        CCN,
        /// <summary>Application (request) long name.</summary>
        ALN,
        /// <summary>Workflow number: project request prefix and the company's sequence number.</summary>
        WFN,
        /// <summary>Contract (project) name.</summary>
        CTN,
        /// <summary>Contract (project) id.</summary>
        CTC,
        /// <summary>Application (request) id.</summary>
        AID
    }
}
