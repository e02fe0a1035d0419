using DevExpress.Web;
using DevExpress.Web.Internal;
using System.Data.SqlClient;

namespace WFM.DataService.PersistenceHelper
{
    public class DBDocumentMangare
    {
        AdminStudio.Data.DBProvider dbProvider;
        public UploadedFile[] Files { get; set; }

        string applicationId = string.Empty;
        public DBDocumentMangare(AdminStudio.Data.DBProvider dataProvider, string ApplicationId)
        {
            dbProvider = dataProvider;
            applicationId = ApplicationId;
        }
    }
}
