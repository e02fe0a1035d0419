/*
 * Wraps one row of AMS_Contracts, held as a Contract object, and adds project-level operations on
 * top of it. Every data property reads or writes that object, and nothing reaches the database
 * until CreateProject or UpdateProject calls Insert or Update on it. Creating a project, or
 * updating it with a changed template, copies the template's role rows into AMS_ItemRole through
 * SetRolePermissions. The other members run their own queries on each call: the servicer lookup,
 * the recipients of subscribed events, open requests by SLA state, and a transactional delete that
 * removes requests and settings before the contract row.
 */
using System;
using System.Collections;
using System.Data;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;

namespace AMSBusinessLayer
{
	/// <summary>A project (AMS_Contracts): requests of a customer company run through one template.</summary>
	public class Project
	{
		/// <summary>
		/// Provider shared by every query here and handed to each Company, Template, Application
		/// and ItemRole this class creates.
		/// </summary>
		private readonly DBProvider m_oDbProvider;
		/// <summary>
		/// Backing row for all the data properties; it is set once in a constructor and never
		/// replaced.
		/// </summary>
		private readonly Contract m_oContract;

		/// <summary>
		/// New, unsaved project; its ContractID is left for CreateProject to assign.
		/// </summary>
		public Project(DBProvider dbProvider)
		{
			m_oDbProvider = dbProvider;
			m_oContract = Contract.get_New(dbProvider);
			// New projects start open to new workflows; the loading constructor keeps whatever
			// value is stored.
			m_oContract.EnabledForNewWorkFlows = true;
		}

		public Project(DBProvider dbProvider, string strProjectID)
		{
			m_oDbProvider = dbProvider;
			m_oContract = Contract.get_Instance(dbProvider, strProjectID);
			// A missing row becomes an ArgumentException, so every other member may assume
			// m_oContract is not null.
			if (m_oContract == null)
				throw new ArgumentException("No project with ID " + strProjectID);
		}

		/// <summary>
		/// ProjectID has no setter: it is assigned only by CreateProject or read from the loaded
		/// row.
		/// </summary>
		public string ProjectID { get { return m_oContract.ContractID; } }
		public string ContractName { get { return m_oContract.ContractName; } set { m_oContract.ContractName = value; } }
		public string CPNumber { get { return m_oContract.CPNnumber; } set { m_oContract.CPNnumber = value; } }
		public string ContractLocator { get { return m_oContract.ContractLocator; } set { m_oContract.ContractLocator = value; } }
		public int ContractType { get { return m_oContract.ContractType; } set { m_oContract.ContractType = value; } }
		public string RequestPrefix { get { return m_oContract.RequestPrefix; } set { m_oContract.RequestPrefix = value; } }
		public string CustomerCompanyID { get { return m_oContract.CompanyID; } set { m_oContract.CompanyID = value; } }
		public string CustomerContactID { get { return m_oContract.PrimaryClientContact; } set { m_oContract.PrimaryClientContact = value; } }
		public string ServicerContactID { get { return m_oContract.PrimarySCContact; } set { m_oContract.PrimarySCContact = value; } }
		public string TemplateID { get { return m_oContract.TemplateID; } set { m_oContract.TemplateID = value; } }
		public string DeploymentTemplateID { get { return m_oContract.DeploymentTemplateID; } set { m_oContract.DeploymentTemplateID = value; } }
		public DateTime StartDate { get { return m_oContract.StartDate; } set { m_oContract.StartDate = value; } }
		public DateTime EndDate { get { return m_oContract.EndDate; } set { m_oContract.EndDate = value; } }
		public int DuePeriod { get { return m_oContract.DefaultDuePeriod; } set { m_oContract.DefaultDuePeriod = value; } }
		public int RiskPeriod { get { return m_oContract.DefaultRiskPeriod; } set { m_oContract.DefaultRiskPeriod = value; } }
		public bool IncludeWeekends { get { return m_oContract.IncludeWeekends; } set { m_oContract.IncludeWeekends = value; } }
		public int SendRiskEmails { get { return m_oContract.SendEmailsAtAppRisk; } set { m_oContract.SendEmailsAtAppRisk = value; } }
		public bool SendEmailWithoutWorkAssignment { get { return m_oContract.SendEmailWithoutWorkAssignment; } set { m_oContract.SendEmailWithoutWorkAssignment = value; } }
		public int AcceptanceTermValue { get { return m_oContract.AcceptanceTermValue; } set { m_oContract.AcceptanceTermValue = value; } }
		public int OnlyViewAssignments { get { return m_oContract.OnlyViewAssignments; } set { m_oContract.OnlyViewAssignments = value; } }
		public bool IsDisabled { get { return m_oContract.Disabled; } set { m_oContract.Disabled = value; } }
		public bool AllowNewWorkFlow { get { return m_oContract.EnabledForNewWorkFlows; } set { m_oContract.EnabledForNewWorkFlows = value; } }

		/// <summary>Company of the user creating the project (the servicer when it is not the customer).</summary>
		public string LoggedUsersCompanyID { get; set; }

		public Company CustomerCompany
		{
			// Each read constructs a new Company; an empty CustomerCompanyID yields null rather
			// than a lookup.
			get { return string.IsNullOrEmpty(CustomerCompanyID) ? null : new Company(m_oDbProvider, CustomerCompanyID); }
		}

		/// <summary>The company serving the customer company (AMS_ServiceCompanyJoin), or the customer itself.</summary>
		public Company ServicerCompany
		{
			get
			{
				// Looks the customer up in the service join table; no row or a NULL column falls
				// back to the customer's own ID, so a self-served company is its own servicer.
				object id = m_oDbProvider.ExecuteScalar(CommandType.Text, "SELECT ServiceCompanyID FROM AMS_ServiceCompanyJoin WHERE CompanyID = @CompanyID",
					m_oDbProvider.CreateParameter("@CompanyID", CustomerCompanyID));
				return new Company(m_oDbProvider, id == null || id == DBNull.Value ? CustomerCompanyID : Convert.ToString(id));
			}
		}

		public Template Template
		{
			get { return string.IsNullOrEmpty(TemplateID) ? null : new Template(m_oDbProvider, TemplateID); }
		}

		public Template DeploymentTemplate
		{
			get
			{
				// none set: the zero id, which no template has (RolesHelper matches items by it without a check)
				return new Template(m_oDbProvider, string.IsNullOrEmpty(DeploymentTemplateID) ? Guid.Empty.ToString() : DeploymentTemplateID);
			}
		}

		/// <summary>True when requests of this project use its template already.</summary>
		public bool CurrentTemplateHasApplications
		{
			get
			{
				// Counts only requests whose TemplateID matches the current one, so requests left
				// on an earlier template do not count; a NULL or missing count reads as false.
				object n = m_oDbProvider.ExecuteScalar(CommandType.Text, "SELECT COUNT(*) FROM AMS_Application WHERE ContractID = @ContractID AND TemplateID = @TemplateID",
					m_oDbProvider.CreateParameter("@ContractID", ProjectID), m_oDbProvider.CreateParameter("@TemplateID", TemplateID));
				return n != null && n != DBNull.Value && Convert.ToInt32(n) > 0;
			}
		}

		/// <summary>Inserts the project and gives it its template's role permissions.</summary>
		public bool CreateProject()
		{
			// An ID set before the call is kept; otherwise a new one comes from the provider
			// before the insert needs it.
			if (string.IsNullOrEmpty(m_oContract.ContractID))
				m_oContract.ContractID = Convert.ToString(m_oDbProvider.GetNewID());
			if (!m_oContract.Insert())
				return false;
			// Permissions are copied only after the insert succeeds, since they are keyed by the
			// ContractID; the result is false if any ItemRole insert fails, even though the
			// contract row is already stored.
			return SetRolePermissions();
		}

		/// <summary>Writes the project; when its template changed, its role permissions are taken from the new template.</summary>
		public bool UpdateProject(bool templateChanged, bool templateDone)
		{
			// Nothing else runs if the contract write fails; once it succeeds the method returns
			// true, and the outcome of SetRolePermissions is not passed back.
			if (!m_oContract.Update())
				return false;
			if (templateChanged)
				SetRolePermissions();
			return true;
		}

		/// <summary>Copies the template's role permissions and notifications (AMS_TemplateRole) to the project (AMS_ItemRole).</summary>
		public bool SetRolePermissions()
		{
			IDataParameter contract = m_oDbProvider.CreateParameter("@ContractID", ProjectID);
			// Clearing first makes a second call replace the project's rows rather than add
			// duplicates; the delete runs even when the template has no roles, leaving the project
			// with none.
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, "DELETE FROM AMS_ItemRole WHERE ContractID = @ContractID", contract);
			foreach (AdminStudio.Data.Model.RelationalObjects.TemplateRole tr in
				RelationFactory.Load(m_oDbProvider, typeof(AdminStudio.Data.Model.RelationalObjects.TemplateRole), "TemplateID", TemplateID))
			{
				AMSBusinessLayer.ItemRole ir = AMSBusinessLayer.ItemRole.get_New(m_oDbProvider);
				ir.ContractID = ProjectID;
				ir.ItemID = tr.ItemID;
				ir.RoleID = tr.RoleID;
				ir.PersonID_ = tr.PersonID_;
				// A blank permission character is stored as null, any other character as its
				// one-letter string.
				ir.Permission = tr.Permission == ' ' ? null : tr.Permission.ToString();
				ir.EventType = tr.EventType;
				ir.MajorMinorType = tr.MajorMinorType;
				ir.DataWFType = tr.DataWFType;
				// Stops at the first failed insert; the delete and the earlier inserts are not
				// undone here.
				if (!ir.Insert())
					return false;
			}
			return true;
		}

		/// <summary>E-mail addresses of the project's subscribers (AMS_ProjectEmails) to the events in eventType.</summary>
		public ArrayList GetNotificationEmailAddresses(int eventType)
		{
			Hashtable seen = new Hashtable();
			ArrayList result = new ArrayList();
			foreach (ProjectEmails pe in ProjectEmails.get_All_For_Contract(m_oDbProvider, ProjectID))
			{
				// eventType is a bit mask, and a subscription matches when it shares any bit with
				// it: a row with EventType 6 (bits 2 and 4) matches a call with 4, since 6 & 4 =
				// 4, but not a call with 8.
				if ((pe.EventType & eventType) == 0) continue;
				ArrayList emails = new ArrayList();
				// One source per row is used, in this order: role, then person, then external
				// address. A null list from Role.GetEmailAddress keeps the empty list.
				if (!string.IsNullOrEmpty(pe.RoleID_))
					emails = new Role(m_oDbProvider, pe.RoleID_).GetEmailAddress() ?? emails;
				else if (!string.IsNullOrEmpty(pe.PersonID_))
				{
					Person person = new Person(m_oDbProvider, pe.PersonID_);
					if (!string.IsNullOrEmpty(person.Email)) emails.Add(person.Email);
				}
				else if (!string.IsNullOrEmpty(pe.ExternalEmailId))
				{
					EmailRepository external = EmailRepository.get_Instance(m_oDbProvider, pe.ExternalEmailId);
					if (external != null && !string.IsNullOrEmpty(external.ExternalEmailAddress)) emails.Add(external.ExternalEmailAddress);
				}
				// The Hashtable drops repeats across rows while result keeps first-seen order;
				// matching is exact, so addresses differing only in case both appear.
				foreach (string email in emails)
					if (!seen.ContainsKey(email)) { seen.Add(email, email); result.Add(email); }
			}
			return result;
		}

		/// <summary>The project's requests that are not completed and whose SLA state is the one asked for, by ApplicationID.</summary>
		public Hashlist GetActiveApplications(Application.enSLAStatus slaStatus)
		{
			Hashlist apps = new Hashlist();
			// Rows with StatusSummary 90 are left out in SQL; the SLA state is known only after
			// loading each Application, so that filter runs row by row in upload order.
			DataSet ds = m_oDbProvider.ExecuteDataset(CommandType.Text,
				"SELECT ApplicationID FROM AMS_Application WHERE ContractID = @ContractID AND StatusSummary <> 90 ORDER BY UploadDate",
				m_oDbProvider.CreateParameter("@ContractID", ProjectID));
			foreach (DataRow row in ds.Tables[0].Rows)
			{
				Application app = new Application(m_oDbProvider, Convert.ToString(row["ApplicationID"]));
				if (app.SLACompliance == slaStatus)
					apps.Add(app.ApplicationID, app);
			}
			return apps;
		}

		public bool Delete()
		{
			DBConnection conn = null;
			IDbTransaction trans = null;
			try
			{
				// Opens the connection only if the provider handed it back closed; finally closes
				// it on every path.
				conn = m_oDbProvider.GetConnection();
				if (conn.State != ConnectionState.Open)
					conn.Open();
				trans = conn.BeginTransaction();
				// A false result rolls back without logging; an exception logs its message and
				// rolls back if the transaction had begun.
				if (!InternalDelete())
				{
					trans.Rollback();
					return false;
				}
				trans.Commit();
				return true;
			}
			catch (Exception e)
			{
				m_oDbProvider.GetTraceObject().LogError("AMSBusinessLayer.Project.Delete error " + e.Message);
				if (trans != null)
					trans.Rollback();
				return false;
			}
			finally
			{
				if (conn != null)
					conn.Close();
			}
		}

		/// <summary>Deletes the project's requests, settings and the project, inside the caller's transaction.</summary>
		internal bool InternalDelete()
		{
			// Requests go first, each through Application.InternalDelete, so nothing that refers
			// to the contract remains when its row is deleted last.
			DataSet ds = m_oDbProvider.ExecuteDataset(CommandType.Text, "SELECT ApplicationID FROM AMS_Application WHERE ContractID = @ContractID",
				m_oDbProvider.CreateParameter("@ContractID", ProjectID));
			foreach (DataRow row in ds.Tables[0].Rows)
				new Application(m_oDbProvider, Convert.ToString(row["ApplicationID"])).InternalDelete();

			// Row counts of these deletes are not checked; tables with no rows for the project are
			// simply unaffected.
			foreach (string sql in new string[] {
				"DELETE FROM AMS_ItemRole WHERE ContractID = @ContractID",
				"DELETE FROM AMS_ProjectEmails WHERE ContractID_ = @ContractID",
				"DELETE FROM AMS_ContractAutoAssignments WHERE ContractID_ = @ContractID",
				"DELETE FROM AMS_Holidays WHERE ContractID = @ContractID",
				"DELETE FROM AMS_Settings WHERE SettingOwner = @ContractID" })
				m_oDbProvider.ExecuteNonQuery(CommandType.Text, sql, m_oDbProvider.CreateParameter("@ContractID", ProjectID));
			// Only the contract delete decides the result that Delete sees.
			return m_oContract.Delete();
		}
	}
}
