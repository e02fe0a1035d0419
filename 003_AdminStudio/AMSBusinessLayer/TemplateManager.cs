/*
 * Static lookups of template and major-item IDs, each running one parameterized query through the
 * DBProvider it is given and returning IDs as strings in an ArrayList. GetTemplates filters by
 * company visibility and optional status. The two item lookups return IDs in SortOrder order with
 * duplicates dropped.
 */
using System;
using System.Data;
using System.Collections;
using AdminStudio.Data;


namespace AMSBusinessLayer
{

	/// <summary>
	/// Summary description for TemplateManager.
	/// </summary>
	public class TemplateManager
	{
		public TemplateManager()
		{
		}

        // Template status filter
        public enum ETemplateStatusFilter
        {
            /// <summary>
            /// The numeric values of the first two members are bound directly as the Status value,
            /// so they must match the Status column (InitTemplate reads above zero as active).
            /// etsfAll removes the status filter.
            /// </summary>
            etsfInactive = 0, etsfActive = 1, etsfAll = 2
        }

        /// <summary>
        /// Lists template IDs owned by the company plus global templates of other companies,
        /// skipping rows with OriginalTemplateID set, ordered by company then name. Exceptions are
        /// swallowed: a failure before the list is created returns null, and a failure while
        /// reading returns the IDs read so far.
        /// </summary>
        public static ArrayList GetTemplates(DBProvider dbProvider, string strCompanyID, ETemplateStatusFilter eStatusFilter)
        {
            IDataReader drTemplates = null;
            ArrayList arrayTemplateIDs = null;
            try 
            {
                String strSQLCmd = null;
                if (eStatusFilter == ETemplateStatusFilter.etsfInactive || eStatusFilter == ETemplateStatusFilter.etsfActive)
                {
                    strSQLCmd = "SELECT Distinct TemplateID, SCompanyID, TemplateName FROM AMS_Templates WHERE (SCompanyID=@CompanyID OR ( SCompanyID <> @CompanyID AND IsGlobal = 1)) AND Status=@Status AND OriginalTemplateID IS NULL ORDER BY SCompanyID, TemplateName";
                    IDataParameter oCompanyIDParam = dbProvider.CreateParameter("@CompanyID", strCompanyID);
                    // The enum itself is passed, so etsfInactive binds 0 and etsfActive binds 1.
                    IDataParameter oStatusParam = dbProvider.CreateParameter("@Status", eStatusFilter);

                    drTemplates = dbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oCompanyIDParam, oStatusParam });
                }
                else
                {
                    strSQLCmd = "SELECT Distinct TemplateID, SCompanyID, TemplateName FROM AMS_Templates WHERE (SCompanyID=@CompanyID OR ( SCompanyID <> @CompanyID AND IsGlobal = 1)) AND OriginalTemplateID IS NULL ORDER BY SCompanyID, TemplateName";
                    IDataParameter oCompanyIDParam = dbProvider.CreateParameter("@CompanyID", strCompanyID);
                    
                    drTemplates = dbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oCompanyIDParam });
                }

                arrayTemplateIDs = new ArrayList();
                while (drTemplates != null && drTemplates.Read()) 
                {
                    arrayTemplateIDs.Add(Convert.ToString(drTemplates[0]));
                }	
            } 
            catch
            {
            }
            finally 
            {
                if(drTemplates != null)
                {
                    drTemplates.Close();
                }
            }

            return arrayTemplateIDs;
        }

		/// <summary>
		/// Returns distinct workflow major item IDs whose WFMajorItemType is strictly below
		/// WFMajorType, in SortOrder order; a bound of 3 keeps types 0 to 2.
		/// </summary>
		public static ArrayList GetWFMajorItems( string TemplateID, int WFMajorType, DBProvider dbProvider)
		{
			ArrayList arrayWFMajorIDs = new ArrayList();
			String strSQLCmd = String.Format("select WFMajorItemID from AMS_WFMajorItemTpl " + 
												"where templateID=@TemplateID and WFMajorItemType < {0} order by SortOrder", 
												WFMajorType);
			IDataParameter oTemplateIDParam = dbProvider.CreateParameter("@TemplateID", TemplateID);
			// The reader is created outside the try, so a failing query throws before there is
			// anything to close.
			IDataReader drWFMajors = dbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });
			try 
			{
			while ( drWFMajors != null && drWFMajors.Read() ) 
			{
				string strWFMajorItemID = Convert.ToString( drWFMajors.GetValue( drWFMajors.GetOrdinal("WFMajorItemID")));
				if ( !arrayWFMajorIDs.Contains( strWFMajorItemID) )
				{
					arrayWFMajorIDs.Add(strWFMajorItemID);
				}
			}
			} 
			finally 
			{
				if(drWFMajors != null)
				{
					drWFMajors.Close();
				}
			}

			return arrayWFMajorIDs;
		}

		/// <summary>
		/// Reads through a DataSet instead of a reader, so nothing needs closing. Returns distinct
		/// IDs in SortOrder order and an empty list when no table comes back. Unlike
		/// Template.GetDataMajorItems, empty IDs are not filtered out.
		/// </summary>
		public static ArrayList GetDataMajorItems(string strTemplateID, DBProvider dbProvider )
		{
			ArrayList strMajorItemArray = new ArrayList();
			string strQuery = "SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID=@TemplateID ORDER BY SortOrder";
			IDataParameter oTemplateIDParam = dbProvider.CreateParameter("@TemplateID", strTemplateID);

			DataSet temDataSet = dbProvider.ExecuteDataset(CommandType.Text, strQuery, new IDataParameter[] { oTemplateIDParam });
			if ( temDataSet.Tables.Count > 0 )
			{
				foreach(DataRow rw in temDataSet.Tables[0].Rows) 
				{ 
					string strMajorItemID = Convert.ToString( rw["DataMajorItemID"]);
					if ( !strMajorItemArray.Contains( strMajorItemID) )
					{
						strMajorItemArray.Add(strMajorItemID);
					}
				}
			}
			return strMajorItemArray;
		}
	}
}
