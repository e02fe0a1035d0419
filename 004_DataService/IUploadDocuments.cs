namespace WFM.DataService
{
    /// <summary>
    /// ProcessRequest has no return value, so callers get no success flag from it. The location
    /// comes from GetFileLocationfor as a string.
    /// </summary>
    public interface IUploadDocuments : ILogicService
    {
        /// <summary>
        /// Gets the file location.
        /// </summary>
        /// <param name="_amsApplicationID">The _AMS application ID.</param>
        /// <param name="_uploadFileType">Type of the _upload file.</param>
        string GetFileLocationfor(string _amsApplicationID, string _uploadFileType);

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="UploadLocation">The upload location.</param>
        /// <param name="applicaitonId">The applicaiton id.</param>
        /// <param name="UploadId">The upload id.</param>
        /// <param name="UploadType">Type of the upload.</param>
        /// <param name="ItemID">The item ID.</param>
        /// <param name="uploadFileName">Name of the upload file.</param>
        void ProcessRequest(string UploadLocation, string applicaitonId, string UploadId, string UploadType, string ItemID, string uploadFileName, string personId);
    }
}
