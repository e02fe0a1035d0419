/*
 * Row classes for companies, people, roles, role membership, product tasks, permissions, directory
 * servers and projects. Most lookups go through RelationFactory.Load with a column filter,
 * returning the first match or null, or the whole list when a name may repeat. A few run their own
 * parameterized scalar query and then load the full row by key. AutoImportLDAPUser combines a
 * lookup with an insert so that a directory user is added only once. Roles.CompanyName loads the
 * owning company each time it is read.
 */
using System;
using System.Collections;
using System.Linq;

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>Row of AMS_Company.</summary>
	[Serializable]
	public class AMS_Company : Relation
	{
		/// <summary>
		/// A string key without the identity flag: Insert fills CompanyID from Provider.GetNewID
		/// when it is still unset.
		/// </summary>
		public AMS_Company(DBProvider provider) : base(provider, "AMS_Company", "CompanyID") { }
		public static AMS_Company get_Instance(DBProvider provider, string id) { return (AMS_Company)RelationFactory.LoadOne(provider, typeof(AMS_Company), id); }
		/// <summary>
		/// A null filter selects every company, ordered by CompanyName.
		/// </summary>
		public static ArrayList get_All(DBProvider provider) { return RelationFactory.Load(provider, typeof(AMS_Company), (Hashtable)null, "CompanyName"); }

		public string CompanyID
		{
			get { return S(); }
			set { V(value); }
		}
		public string CompanyName
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_Person: a user or (IsGroup) a directory group.</summary>
	[Serializable]
	public class Person : Relation
	{
		public Person(DBProvider provider) : base(provider, "AMS_Person", "PersonID") { }
		public static Person get_Instance(DBProvider provider, string id) { return (Person)RelationFactory.LoadOne(provider, typeof(Person), id); }
		/// <summary>
		/// Same lookup as get_Instance under another name.
		/// </summary>
		public static Person Instance(DBProvider provider, string id) { return get_Instance(provider, id); }
		/// <summary>
		/// The new row is not in the table yet, so Update on it runs Insert, which also generates
		/// PersonID.
		/// </summary>
		public static Person get_New(DBProvider provider) { return new Person(provider); }
		/// <summary>
		/// Each filter entry must match exactly, and a null value matches IS NULL; the list is
		/// sorted by UserName.
		/// </summary>
		public static ArrayList get_by_filter(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(Person), filter, "UserName"); }

		public static Person get_Instance_By_DistinguishedName(DBProvider provider, string distinguishedName)
		{
			// No ORDER BY is given, so when several people share the name, which one comes first
			// is left to the database.
			ArrayList list = RelationFactory.Load(provider, typeof(Person), "DistinguishedName", distinguishedName);
			return list.Count > 0 ? (Person)list[0] : null;
		}

		/// <summary>The first person whose distinguished name matches the LIKE pattern.</summary>
		public static Person get_Instance_By_DistinguishedNameLike(DBProvider provider, string pattern)
		{
			// The pattern goes in as a parameter, so its % and _ still act as LIKE wildcards;
			// ORDER BY UserName makes the first match the one with the lowest user name.
			string sql = "SELECT PersonID FROM AMS_Person WHERE DistinguishedName LIKE @Pattern ORDER BY UserName";
			object id = provider.ExecuteScalar(System.Data.CommandType.Text, sql, provider.CreateParameter("@Pattern", pattern));
			// No match gives null; otherwise a second query loads the whole row by its PersonID.
			return id == null || id == DBNull.Value ? null : get_Instance(provider, Convert.ToString(id));
		}

		/// <summary>Adds a directory user to the company (once) and returns its PersonID.</summary>
		public static string AutoImportLDAPUser(DBProvider provider, string loggedInPersonID, string companyID, string userName, string distinguishedName, string directoryServiceID)
		{
			Hashtable filter = new Hashtable();
			// The match needs the same distinguished name under the same directory service; the
			// same name under another service counts as a different person.
			filter.Add("DistinguishedName", distinguishedName);
			filter.Add("DirectoryServiceID", directoryServiceID);
			ArrayList existing = RelationFactory.Load(provider, typeof(Person), filter);
			if (existing.Count > 0)
				return ((Person)existing[0]).PersonID;

			Person p = get_New(provider);
			p.CompanyID = companyID;
			p.UserName = userName;
			p.DistinguishedName = distinguishedName;
			p.DirectoryServiceID = directoryServiceID;
			// A new import is enabled, a user rather than a group, and flagged as auto-imported.
			p.Disabled = false;
			p.IsGroup = 0;
			p.IsAutoImported = 1;
			// Insert sets PersonID from GetNewID before it runs the statement, so the id read next
			// is the one written.
			p.Insert();
			return p.PersonID;
		}

		public string PersonID
		{
			get { return S(); }
			set { V(value); }
		}
		public string CompanyID
		{
			get { return S(); }
			set { V(value); }
		}
		public string UserName
		{
			get { return S(); }
			set { V(value); }
		}
		public string Email
		{
			// The column is named explicitly; because Relation's value table ignores case, this is
			// the same entry the property name would reach.
			get { return S("email"); }
			set { V(value, "email"); }
		}
		public string DistinguishedName
		{
			get { return S(); }
			set { V(value); }
		}
		public string DirectoryServiceID
		{
			get { return S(); }
			set { V(value); }
		}
		public bool Disabled
		{
			// DBNull reads as false; a text value counts as true only for "1" or "true".
			get { return B(); }
			set { V(value); }
		}
		public int IsGroup
		{
			// AutoImportLDAPUser writes 0 here for a user.
			get { return I(); }
			set { V(value); }
		}
		public int IsAutoImported
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_Roles.</summary>
	[Serializable]
	public class Roles : Relation
	{
		public Roles(DBProvider provider) : base(provider, "AMS_Roles", "RoleID") { }
		public static Roles get_Instance(DBProvider provider, string id) { return (Roles)RelationFactory.LoadOne(provider, typeof(Roles), id); }
		public static Roles Instance(DBProvider provider, string id) { return get_Instance(provider, id); }
		/// <summary>
		/// Every role of the company, in no set order.
		/// </summary>
		public static ArrayList get_InstanceByCompany(DBProvider provider, string companyID) { return RelationFactory.Load(provider, typeof(Roles), "CompanyID", companyID); }
		/// <summary>
		/// This overload takes a filter and returns all matches sorted by RoleName, while the
		/// string overload returns only one.
		/// </summary>
		public static ArrayList get_InstanceByName(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(Roles), filter, "RoleName"); }

		public static Roles get_InstanceByName(DBProvider provider, string roleName)
		{
			// First role with exactly this name, or null.
			ArrayList list = RelationFactory.Load(provider, typeof(Roles), "RoleName", roleName);
			return list.Count > 0 ? (Roles)list[0] : null;
		}

		public string RoleID
		{
			get { return S(); }
			set { V(value); }
		}
		public string RoleName
		{
			get { return S(); }
			set { V(value); }
		}
		public string CompanyID
		{
			get { return S(); }
			set { V(value); }
		}

		public string CompanyName
		{
			get
			{
				// An empty or null CompanyID skips the query; otherwise the company is loaded
				// again on every read.
				AMS_Company company = string.IsNullOrEmpty(CompanyID) ? null : AMS_Company.get_Instance(Provider, CompanyID);
				// A missing company gives an empty string rather than null.
				return company == null ? string.Empty : company.CompanyName;
			}
		}
	}

	/// <summary>Row of AMS_PersonRole: a person's membership of a role.</summary>
	[Serializable]
	public class PersonRole : Relation
	{
		public PersonRole(DBProvider provider) : base(provider, "AMS_PersonRole", "PersonRoleID") { }

		public static bool UsersExistInRole(DBProvider provider, string roleID)
		{
			// Counts membership rows for the role, with the role id passed as a parameter.
			object n = provider.ExecuteScalar(System.Data.CommandType.Text, "SELECT COUNT(*) FROM AMS_PersonRole WHERE RoleID = @RoleID",
				provider.CreateParameter("@RoleID", roleID));
			// Any count above zero means the role has members; a null or DBNull result counts as
			// none.
			return n != null && n != DBNull.Value && Convert.ToInt32(n) > 0;
		}
	}

	/// <summary>Row of AMS_Tasks: a task (area) of the product that permissions belong to.</summary>
	[Serializable]
	public class Task : Relation
	{
		/// <summary>
		/// Identity key: TaskID comes back from the database on Insert.
		/// </summary>
		public Task(DBProvider provider) : base(provider, "AMS_Tasks", "TaskID", true) { }

		public static Task get_InstanceByName(DBProvider provider, string taskName)
		{
			// First task with exactly this name, or null.
			ArrayList list = RelationFactory.Load(provider, typeof(Task), "TaskName", taskName);
			return list.Count > 0 ? (Task)list[0] : null;
		}

		public int TaskID
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_Permission: one permission of a task; PermissionValue is what the code tests.</summary>
	[Serializable]
	public class Permission : Relation
	{
		public Permission(DBProvider provider) : base(provider, "AMS_Permission", "PermissionID", true) { }
		public static Permission get_Instance(DBProvider provider, int id) { return (Permission)RelationFactory.LoadOne(provider, typeof(Permission), id); }

		public static Permission get_InstanceByTask(DBProvider provider, int taskID, string description)
		{
			// A permission is found by its task together with its description; both must match
			// exactly.
			Hashtable filter = new Hashtable();
			filter.Add("TaskID", taskID);
			filter.Add("Description", description);
			ArrayList list = RelationFactory.Load(provider, typeof(Permission), filter);
			return list.Count > 0 ? (Permission)list[0] : null;
		}

		public int PermissionID
		{
			get { return I(); }
			set { V(value); }
		}
		public int TaskID
		{
			get { return I(); }
			set { V(value); }
		}
		public int PermissionValue
		{
			// A DBNull PermissionValue reads as 0.
			get { return I(); }
			set { V(value); }
		}
		public string Description
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_DirectoryServices: an LDAP / Active Directory server users sign in against.</summary>
	[Serializable]
	public class DirectoryServices : Relation
	{
		public DirectoryServices(DBProvider provider) : base(provider, "AMS_DirectoryServices", "DirectoryServiceID") { }
		public static DirectoryServices get_Instance(DBProvider provider, string id) { return (DirectoryServices)RelationFactory.LoadOne(provider, typeof(DirectoryServices), id); }
		/// <summary>
		/// Every directory service, sorted by DirectoryServiceName.
		/// </summary>
		public static ArrayList All(DBProvider provider) { return RelationFactory.Load(provider, typeof(DirectoryServices), (Hashtable)null, "DirectoryServiceName"); }

		public static DirectoryServices get_ByName(DBProvider provider, string name)
		{
			// First server with exactly this name, or null.
			ArrayList list = RelationFactory.Load(provider, typeof(DirectoryServices), "DirectoryServiceName", name);
			return list.Count > 0 ? (DirectoryServices)list[0] : null;
		}

		public string DirectoryServiceID
		{
			get { return S(); }
			set { V(value); }
		}
		public string DomainName
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_Contracts: a project, using one template, owned by a (customer) company.</summary>
	[Serializable]
	public class Contract : Relation
	{
		public Contract(DBProvider provider) : base(provider, "AMS_Contracts", "ContractID") { }
		public static Contract get_Instance(DBProvider provider, string id) { return (Contract)RelationFactory.LoadOne(provider, typeof(Contract), id); }
		public static Contract GetInstance(DBProvider provider, string id) { return get_Instance(provider, id); }
		public static Contract get_New(DBProvider provider) { return new Contract(provider); }
		public static ArrayList get_All(DBProvider provider) { return RelationFactory.Load(provider, typeof(Contract), (Hashtable)null, "ContractName"); }
		/// <summary>
		/// Cast checks each loaded row as a Contract; the list keeps load order, since no ORDER BY
		/// is given.
		/// </summary>
		public static System.Collections.Generic.List<Contract> get_All_By_Template(DBProvider provider, string templateID)
		{
			return new System.Collections.Generic.List<Contract>(RelationFactory.Load(provider, typeof(Contract), "TemplateID", templateID).Cast<Contract>());
		}

		/// <summary>Every project of that name (the caller tells none from several).</summary>
		public static ArrayList get_InstanceByName(DBProvider provider, string contractName)
		{
			// An empty list means no project has the name; more than one entry means the name
			// repeats.
			return RelationFactory.Load(provider, typeof(Contract), "ContractName", contractName);
		}

		public string ContractID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ContractName
		{
			get { return S(); }
			set { V(value); }
		}
		public string CompanyID
		{
			get { return S(); }
			set { V(value); }
		}
		public string TemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string RequestPrefix
		{
			get { return S(); }
			set { V(value); }
		}
		public string DeploymentTemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string CPNnumber
		{
			get { return S(); }
			set { V(value); }
		}
		public string ContractLocator
		{
			get { return S(); }
			set { V(value); }
		}
		public int ContractType
		{
			get { return I(); }
			set { V(value); }
		}
		public DateTime StartDate
		{
			// Unset dates read as DateTime.MinValue rather than null.
			get { return D(); }
			set { V(value); }
		}
		public DateTime EndDate
		{
			get { return D(); }
			set { V(value); }
		}
		public string PrimaryClientContact
		{
			get { return S(); }
			set { V(value); }
		}
		public string PrimarySCContact
		{
			get { return S(); }
			set { V(value); }
		}
		public int AcceptanceTermValue
		{
			get { return I(); }
			set { V(value); }
		}
		public int OnlyViewAssignments
		{
			get { return I(); }
			set { V(value); }
		}
		public int DefaultDuePeriod
		{
			get { return I(); }
			set { V(value); }
		}
		public int DefaultRiskPeriod
		{
			get { return I(); }
			set { V(value); }
		}
		public bool IncludeWeekends
		{
			// Text "1" or "true" reads as true; DBNull reads as false.
			get { return B(); }
			set { V(value); }
		}
		public int SendEmailsAtAppRisk
		{
			get { return I(); }
			set { V(value); }
		}
		public bool SendEmailWithoutWorkAssignment
		{
			get { return B(); }
			set { V(value); }
		}
		public bool Disabled
		{
			get { return B(); }
			set { V(value); }
		}
		public bool EnabledForNewWorkFlows
		{
			get { return B(); }
			set { V(value); }
		}
	}
}
