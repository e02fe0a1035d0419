using System;
using System.Data;
using AdminStudio.Trace;

namespace AdminStudio.Data
{
    /// <summary>Data sets of the classic pages: plain queries, an application with its items and templates, a customer.</summary>
    public class DataAccess
    {
        private readonly DBProvider m_oProvider;

        public DataAccess() : this(WebTrace.Instance) { }

        /// <summary>
        /// Uses the "DefaultConnectionString" setting and throws ConfigurationErrorsException when
        /// it is not configured.
        /// </summary>
        public DataAccess(TraceLog trace) : this(DbProviderFactory.Create(trace)) { }

        public DataAccess(DBProvider provider)
        {
            m_oProvider = provider;
        }

        public DataSet GetDataSet(string strSQL)
        {
            return m_oProvider.ExecuteDataset(CommandType.Text, strSQL);
        }

        /// <summary>
        /// An application request (AMS_Application) with its items, company and service companies, issues,
        /// uploaded files, audit trail and its template's phases, steps, data groups, data elements and their
        /// options; relations ApplicationItem_DataMinorItemTpl and DataMinorItemTpl_DataMinorItemTextTpl.
        /// nApplicationType tells an application's data set from a deployment's; both read the same tables.
        /// </summary>
        public DataSet GetApplicationDataSet(string strApplicationID, int nApplicationType)
        {
            DataSet ds = new DataSet("Application");
            // Quotes are doubled so the id stays inside one T-SQL literal. A null id becomes ''.
            string app = "'" + Escape(strApplicationID) + "'";
            // Every template query looks up the application's current TemplateID by subquery, so
            // all template tables follow the same template.
            string tpl = "(SELECT TemplateID FROM AMS_Application WHERE ApplicationID = " + app + ")";
            Fill(ds, "AMS_Application", "SELECT * FROM AMS_Application WHERE ApplicationID = " + app);
            Fill(ds, "AMS_ApplicationItem", "SELECT * FROM AMS_ApplicationItem WHERE ApplicationID = " + app);
            // Both the application's own company and its service companies listed in
            // AMS_ServiceCompanyJoin.
            Fill(ds, "AMS_Company", "SELECT * FROM AMS_Company WHERE CompanyID IN (SELECT CompanyID FROM AMS_Application WHERE ApplicationID = " + app
                + ") OR CompanyID IN (SELECT j.ServiceCompanyID FROM AMS_ServiceCompanyJoin j INNER JOIN AMS_Application a ON a.CompanyID = j.CompanyID WHERE a.ApplicationID = " + app + ")");
            Fill(ds, "AMS_Issues", "SELECT * FROM AMS_Issues WHERE ApplicationID = " + app);
            Fill(ds, "AMS_UploadedFiles", "SELECT * FROM AMS_UploadedFiles WHERE ApplicationID = " + app);
            Fill(ds, "AMS_AuditTrail", "SELECT * FROM AMS_AuditTrail WHERE ApplicationID = " + app);
            Fill(ds, "AMS_WFMajorItemTpl", "SELECT * FROM AMS_WFMajorItemTpl WHERE TemplateID = " + tpl + " ORDER BY SortOrder");
            Fill(ds, "AMS_WFMinorItemTpl", "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID IN (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = " + tpl + ") ORDER BY SortOrder");
            Fill(ds, "AMS_DataMajorItemTpl", "SELECT * FROM AMS_DataMajorItemTpl WHERE TemplateID = " + tpl + " ORDER BY SortOrder");
            // One subquery, shared by the minor items and their options, so both tables cover the
            // same set of items.
            string minors = "SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE DataMajorItemID IN (SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = " + tpl + ")";
            Fill(ds, "AMS_DataMinorItemTpl", "SELECT * FROM AMS_DataMinorItemTpl WHERE DataMinorItemID IN (" + minors + ") ORDER BY SortOrder");
            Fill(ds, "AMS_DataMinorItemTextTpl", "SELECT * FROM AMS_DataMinorItemTextTpl WHERE DataMinorItemID IN (" + minors + ") ORDER BY SortOrder");

            // createConstraints is false, so no unique or foreign key constraints are added. Item
            // rows with no matching template row do not throw. The named columns must exist in the
            // filled tables.
            ds.Relations.Add("ApplicationItem_DataMinorItemTpl", ds.Tables["AMS_ApplicationItem"].Columns["ItemID"],
                ds.Tables["AMS_DataMinorItemTpl"].Columns["DataMinorItemID"], false);
            ds.Relations.Add("DataMinorItemTpl_DataMinorItemTextTpl", ds.Tables["AMS_DataMinorItemTpl"].Columns["DataMinorItemID"],
                ds.Tables["AMS_DataMinorItemTextTpl"].Columns["DataMinorItemID"], false);
            return ds;
        }

        /// <summary>A person (AMS_Person) with the company (AMS_Company) the person belongs to.</summary>
        public DataSet GetCustomerDataSet(string strPersonID)
        {
            DataSet ds = new DataSet("Customer");
            string person = "'" + Escape(strPersonID) + "'";
            Fill(ds, "AMS_Person", "SELECT * FROM AMS_Person WHERE PersonID = " + person);
            Fill(ds, "AMS_Company", "SELECT * FROM AMS_Company WHERE CompanyID IN (SELECT CompanyID FROM AMS_Person WHERE PersonID = " + person + ")");
            return ds;
        }

        /// <summary>Writes the added, changed and deleted rows of the named table of the data set to that table.</summary>
        public void UpdateTable(DataSet dsChanges, string strTableName)
        {
            // Nothing is written when the data set is null or lacks the table.
            if (dsChanges == null || !dsChanges.Tables.Contains(strTableName))
                return;
            m_oProvider.UpdateTable(dsChanges.Tables[strTableName], strTableName);
        }

        private void Fill(DataSet ds, string table, string sql)
        {
            m_oProvider.FillDataSet(ds, sql, table);
        }

        private static string Escape(string value)
        {
            // "O'Neil" becomes "O''Neil".
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
