/*
 * Stores uploaded files of a request as rows of AMS_Documents. StoreFile looks for the request's
 * current row with that name. If none exists it inserts one at version 1; otherwise it can first
 * copy that row as an earlier version and then overwrites it. The request and the uploader come
 * from the thread-static ApplicationID and PersonID, so the calling thread must set both before
 * calling StoreFile. The other three static properties are stored but unused here.
 */
using System;
using System.Data;
using AdminStudio.Data;

namespace WFM.DataService.PersistenceHelper
{
    /// <summary>
    /// Keeps the documents of a request in AMS_Documents: a document is a row with ParentFileID -1;
    /// its earlier versions are rows whose ParentFileID is the document's id.
    /// </summary>
    public class DBDataServer
    {
        private readonly DBProvider dbProvider;

        /// <summary>
        /// Each thread sees its own value. A value set on one thread reads as null on another.
        /// </summary>
        [ThreadStatic]
        private static string applicationID;
        [ThreadStatic]
        private static string personID;

        public static string ApplicationID { get { return applicationID; } set { applicationID = value; } }
        public static string PersonID { get { return personID; } set { personID = value; } }
        /// <summary>
        /// Unlike ApplicationID and PersonID, this and the next two properties are ordinary statics
        /// shared by all threads.
        /// </summary>
        public static string CheckBoxIDForNewVersion { get; set; }
        public static string CurrentFolderPath { get; set; }
        public static string SelectedParentFileName { get; set; }

        public DBDataServer(DBProvider provider)
        {
            dbProvider = provider;
        }

        /// <summary>
        /// Stores a file as a document of the request ApplicationID uploaded by PersonID. When the request has a
        /// document of that name, it is replaced; with addNewVersion its current content is kept as an earlier version first.
        /// </summary>
        /// <returns>the document id</returns>
        public string StoreFile(string fileName, string folder, string contentType, byte[] content, bool addNewVersion)
        {
            // ExecuteScalar yields null when no row matches, and the check below also treats a
            // DBNull result as no match.
            object existing = dbProvider.ExecuteScalar(CommandType.Text,
                "SELECT DocumentID FROM AMS_Documents WHERE ApplicationID = @ApplicationID AND ParentFileID = -1 AND Name = @Name",
                dbProvider.CreateParameter("@ApplicationID", ApplicationID), dbProvider.CreateParameter("@Name", fileName));
            // One timestamp serves whichever insert or update follows.
            DateTime now = DateTime.Now;
            if (existing == null || existing == DBNull.Value)
            {
                // Returns the new row's identity value, which becomes the document id.
                object id = dbProvider.InsertRowinTableWithIdentityColumn(CommandType.Text,
                    "INSERT INTO AMS_Documents (ApplicationID, ParentFileID, Name, Size, FileVersion, Content, UploadedBy, UploadedDate) " +
                    "VALUES (@ApplicationID, -1, @Name, @Size, 1, @Content, @UploadedBy, @UploadedDate)",
                    dbProvider.CreateParameter("@ApplicationID", ApplicationID), dbProvider.CreateParameter("@Name", fileName),
                    dbProvider.CreateParameter("@Size", content.Length), dbProvider.CreateParameter("@Content", content),
                    dbProvider.CreateParameter("@UploadedBy", PersonID), dbProvider.CreateParameter("@UploadedDate", now));
                return Convert.ToString(id);
            }

            // The id must fit in an int, or Convert.ToInt32 throws.
            int documentId = Convert.ToInt32(existing);
            if (addNewVersion)
            {
                // Copies the row as it stands, pointing ParentFileID at the document and keeping
                // its FileVersion. This must run before the update below, or the copy would hold
                // the new content.
                dbProvider.ExecuteNonQuery(CommandType.Text,
                    "INSERT INTO AMS_Documents (ApplicationID, ParentFileID, Name, Size, FileVersion, Content, UploadedBy, UploadedDate) " +
                    "SELECT ApplicationID, DocumentID, Name, Size, FileVersion, Content, UploadedBy, UploadedDate FROM AMS_Documents WHERE DocumentID = @DocumentID",
                    dbProvider.CreateParameter("@DocumentID", documentId));
            }
            // Example: a document at version 2 stored with addNewVersion keeps a copy at version 2
            // and becomes version 3 with the new content. Without addNewVersion it stays at
            // version 2 and the old content is overwritten.
            dbProvider.ExecuteNonQuery(CommandType.Text,
                "UPDATE AMS_Documents SET Size = @Size, Content = @Content, UploadedBy = @UploadedBy, UploadedDate = @UploadedDate" +
                (addNewVersion ? ", FileVersion = FileVersion + 1" : "") + " WHERE DocumentID = @DocumentID",
                dbProvider.CreateParameter("@Size", content.Length), dbProvider.CreateParameter("@Content", content),
                dbProvider.CreateParameter("@UploadedBy", PersonID), dbProvider.CreateParameter("@UploadedDate", now),
                dbProvider.CreateParameter("@DocumentID", documentId));
            return documentId.ToString();
        }
    }
}
