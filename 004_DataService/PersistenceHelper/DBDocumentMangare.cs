/*
 * Holds a database provider and an application identifier, both given to its constructor, plus a
 * caller-set array of uploaded files.
 */
using DevExpress.Web;
using System.Data.SqlClient;

namespace WFM.DataService.PersistenceHelper
{
    public class DBDocumentMangare
    {
        AdminStudio.Data.DBProvider dbProvider;
        public UploadedFile[] Files { get; set; }

        /// <summary>
        /// The constructor always overwrites this empty default, even with null.
        /// </summary>
        string applicationId = string.Empty;
        public DBDocumentMangare(AdminStudio.Data.DBProvider dataProvider, string ApplicationId)
        {
            dbProvider = dataProvider;
            applicationId = ApplicationId;
        }
    }
}
