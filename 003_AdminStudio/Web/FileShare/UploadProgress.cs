/*
 * Holds the state of one file upload as a mutable record: file count, bytes done and total, a list
 * of per-file details, start and end times, done and cancelled flags, application identifiers and
 * error text. Every property is a plain get/set over a private field with no checks or links
 * between them, so callers must keep the values consistent. Defaults mark "not yet set": -1 for
 * byte counts, DateTime.MinValue for times, empty strings for text.
 */
using System;
using System.Collections;

namespace AdminStudio.Web.FileShare
{
	public class UploadProgress
	{
		#region "Constructor"

		public UploadProgress()
		{
            // The 20 is only an initial capacity; the list starts empty and grows past 20 as items
            // are added.
            UploadFilesDetails = new ArrayList(20); 
		}

        #endregion

        #region "Public Properties"

        public int FilesCount
        {
            get { return _filesCount; }
            set { _filesCount = value; }
        }

        public long BytesDone
        {
            get { return _bytesDone; }
            set { _bytesDone = value; }
        }

        public long TotalBytes
        {
            get { return _totalBytes; }
            set { _totalBytes = value; }
        }

        /// <summary>
        /// ArrayList is untyped, so nothing enforces what each element is, and the setter accepts
        /// null.
        /// </summary>
        public ArrayList UploadFilesDetails
        {
            get { return _uploadFilesDetails; }
            set { _uploadFilesDetails = value; }
        }

        public DateTime UploadStartedAt
        {
            get { return _uploadStartedAt; }
            set { _uploadStartedAt = value; }
        }

        public DateTime UploadEndedAt
        {
            get { return _uploadEndedAt; }
            set { _uploadEndedAt = value; }
        }

        /// <summary>
        /// Done and cancelled are independent flags; nothing here stops both being true.
        /// </summary>
        public bool IsUploadDone
        {
            get { return _isUploadDone; }
            set { _isUploadDone = value; }
        }

        public bool IsUploadCancelled
        {
            get { return _isUploadCancelled; }
            set { _isUploadCancelled = value; }
        }

        public string AMSApplicationID
        {
            get { return _amsApplicationID; }
            set { _amsApplicationID = value; }
        }

        public string AMSApplicationName
        {
            get { return _amsApplicationName; }
            set { _amsApplicationName = value; }
        }

        public string UploadError
        {
            get { return _uploadError; }
            set { _uploadError = value; }
        }

        #endregion

        #region "Private Variables"

        private int _filesCount = 0;
        /// <summary>
        /// -1 rather than 0 lets a reader tell "size not known yet" from an upload with zero bytes.
        /// </summary>
        private long _bytesDone = -1;
        private long _totalBytes = -1;
        private ArrayList _uploadFilesDetails;
        /// <summary>
        /// DateTime.MinValue means the time has not been recorded.
        /// </summary>
        private DateTime _uploadStartedAt = DateTime.MinValue;
        private DateTime _uploadEndedAt = DateTime.MinValue;
        private bool _isUploadDone = false;
        private bool _isUploadCancelled = false;
        /// <summary>
        /// Text fields start as "" so readers get an empty string, not null, until a value is
        /// assigned.
        /// </summary>
        private string _amsApplicationName = "";
        private string _amsApplicationID = "";
        private string _uploadError = "";

        #endregion
	}
}
