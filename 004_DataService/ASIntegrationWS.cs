namespace WFM.DataService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Data;
    using System.Web.Mvc;
    using System.Xml.Serialization;
    using WFM.Data.ViewModels;
    using static Data.WFMEnums;
    using WFM.Data;
    using System.Configuration;
    using AdminStudio.Global;
    using AdminStudio.Trace;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class data {
        
        private dataSupportedExt[] supportedExtField;
        
        [System.Xml.Serialization.XmlElementAttribute("SupportedExt")]
        public dataSupportedExt[] SupportedExt {
            get {
                return this.supportedExtField;
            }
            set {
                this.supportedExtField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class dataSupportedExt {
        
        private string mainextField;
        
        private string[] supportFormatField;
        
        public string Mainext {
            get {
                return this.mainextField;
            }
            set {
                this.mainextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SupportExt", IsNullable=false)]
        public string[] SupportFormat {
            get {
                return this.supportFormatField;
            }
            set {
                this.supportFormatField = value;
            }
        }
    }

    /// <summary>
    /// Summary description for ASIntegration
    /// </summary>
    public class ASIntegration : LogicServiceBase<IASIntegration>, IASIntegration
    {
		#region Private Methods

		/// <summary>
		/// Method checks whether Apiserver is filled in configuration file
		/// </summary>
		/// <returns></returns>
		private bool IsApiserverAvailabel()
        {
            bool isApiserverAvailabel = false;
            if (Activation.Instance.IsASIntegration && !string.IsNullOrEmpty(GetConfigurationValue("ARAPIServer")))
            {
                isApiserverAvailabel = true;
            }
            return isApiserverAvailabel;
        }

        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion


        /// <summary>
        /// Runs the AdminStudio integration step
        /// </summary>
        /// <returns></returns>
        public ASIntegrationResults RunAsIntegrationStep(string id, string phaseID, string stepID, string stepType, int templateType)
        {
			ASIntegrationResults results = new ASIntegrationResults();

			if (IsApiserverAvailabel())
			{

				bool isCreateNewReceipt = false;
				string arNewReceipt = this.GetConfigurationValue("ReleaseASReceipt").ToString();
				if (!string.IsNullOrEmpty(arNewReceipt))
				{
					isCreateNewReceipt = arNewReceipt == "1" ? true : false;
				}

				int timeOut = 30;
				string timeOutValue = ConfigurationManager.AppSettings["ARThreadTimeOut"];
				if (timeOutValue != null)
				{
					int.TryParse(timeOutValue.ToString(), out timeOut);
				}
				ASIntegrationFactory asCollBuilder = new ASIntegrationFactory(id, phaseID, stepID, this.CurrentUser, this.dbProvider, isCreateNewReceipt);
				ProcessASRequest reqID = new ProcessASRequest(asCollBuilder.CreatorIntegrator());
				results = reqID.RunIntegration(timeOut);

			}
			else
			{
				results.ErrorText = "AdminStudio host url not set/Or product is not licensed for integration";
				results.Status = AsStepStatus.FAILED;
			}

			return results;
		}
        public ASIntegrationResults ARGetMinorItemDetails(string id, string phaseID, string stepID, string stepType, int templateType)
        {
            ASIntegrationResults results = new ASIntegrationResults();

            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(stepID))
            {
                return results;
            }            
            string query = string.Empty;
            if (int.Parse(stepType) == (int)ExpectedStepType.AutomatedAdminStudioImportAnalysis)
            {
                query = "select g.GroupName as ASGroupName,MAX(dbo.ASTestAssessment.GroupID) AS ASGroupID, MAX(dbo.ASTestAssessment.AppCompat) AS AppCompat, MAX(dbo.ASTestAssessment.Virtualization) AS VirtReady,  MAX(dbo.ASTestAssessment.RemoteDesktop) AS RemoteDesktop, MAX(dbo.ASTestAssessment.Quality)AS IdentifyRiskyBehaviors, MAX(dbo.ASTestAssessment.WebApp) AS WebApp, MAX(dbo.ASTestAssessment.Conflicts) AS Conflicts,  p.Flags as PackageFlags from cstblPackage p  WITH (NOLOCK) inner join cstblGroupPackages gp  WITH (NOLOCK) on p.RowID = gp.PkgRowID_ inner join cstblGroups g  WITH (NOLOCK) on g.RowID = gp.ParentGroupCode Inner  join dbo.ASTestAssessment WITH (NOLOCK) ON dbo.ASTestAssessment.GroupID = g.RowID where p.RowID in(SELECT PackageRowID from dbo.AMS_AsIntegrationStatus  WITH (NOLOCK) left outer join dbo.cstblPackage p  WITH (NOLOCK) on p.rowid = PackageRowID  where PackageRowID is not null and ApplicationId = '{0}'and PackageStatus > 1) GROUP BY g.GroupName,g.RowID,p.Flags";
                query = string.Format(query, EscapeSqlValue(id));
                results.ARReportsModel = GetGridResults<ARReportsModel>(query);
            }
            

            query = "SELECT WFDetailValue as Text,WFDetailValue as Value from AMS_WFMinorItemDetails where WFMinorItemID='" + EscapeSqlValue(stepID) + "'";
            results.SelectedMinorDetails = GetGridResults<SelectListItem>(query);
            results.Status = AsStepStatus.SUCCESSFULL;

            results.ApplicationId = id;
            results.StepID = stepID;
            results.PhaseID = phaseID;

            return results;



        }

        public bool ResetAsImportForPackage(string applicationId, string ASIntRefId)
        {
            bool status = false;
            string deleteQuery = string.Format("Delete from dbo.AMS_AsIntegrationStatus where  ApplicationID ='{0}' and ASIntRefId='{1}'", EscapeSqlValue(applicationId), EscapeSqlValue(ASIntRefId));
            dbProvider.ExecuteNonQuery(CommandType.Text, deleteQuery);

            deleteQuery = string.Format("Update AMS_ASIntegrationReferencePath set ImportStatus=0 where ApplicationID ='{0}' and ASIntRefId='{1}'", EscapeSqlValue(applicationId), EscapeSqlValue(ASIntRefId));
            if (dbProvider.ExecuteNonQuery(CommandType.Text, deleteQuery) > 0)
            {
                status = true;
            }
            return status;
        }

        public bool ResetPublishForPackage(string applicationId, string ASIntRefId)
        {
            bool status = false;
            string deleteQuery = string.Format("Delete from dbo.AMS_AsIntegrationStatus where  ApplicationID ='{0}' and ASIntRefId='{1}'", EscapeSqlValue(applicationId), EscapeSqlValue(ASIntRefId));
            dbProvider.ExecuteNonQuery(CommandType.Text, deleteQuery);

            deleteQuery = string.Format("Update AMS_ASIntegrationReferencePath set PublishStatus=0 ,Distributeconid=null where ApplicationID ='{0}' and ASIntRefId='{1}'", EscapeSqlValue(applicationId), EscapeSqlValue(ASIntRefId));
            if (dbProvider.ExecuteNonQuery(CommandType.Text, deleteQuery) > 0)
            {
                status = true;
            }
            return status;
        }

    }
}
