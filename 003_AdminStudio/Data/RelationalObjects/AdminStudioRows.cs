/*
 * Typed rows for the package catalog, the links between requests and workflow projects, and
 * workflows with their tasks. Each class passes its table, its key and whether the key is an
 * identity column to Relation. Each column property reads and writes through Relation's accessors,
 * which take the calling property's name as the column name. Single rows load by key through
 * RelationFactory.LoadOne, and composite-key rows load through a column filter. ApplicationID is
 * the exception: it runs its own query on every read instead of reading a stored column.
 */
using System;
using System.Collections;

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>Row of cstblPackage: a package in the AdminStudio application catalog.</summary>
	[Serializable]
	public class Package : Relation
	{
		/// <summary>Kinds of package (the Flags column).</summary>
		public enum PackageType
		{
			/// <summary>
			/// Stored as an integer in Flags; the getter casts any integer it finds, so a value
			/// outside these names still comes back as an unnamed PackageType.
			/// </summary>
			MSI = 0,
			OSPackage = 1,
			VirtualApp = 2,
			AppV = 3,
			ThinApp = 4,
			XenApp = 5
		}

		/// <summary>Whether the package is in the software repository (the SoftwareRepositoryFlag column).</summary>
		public enum SoftwareRepositoryState
		{
			NotInSoftwareRepository = 0,
			SoftwareRepository = 1
		}

		/// <summary>
		/// The identity key makes Insert leave RowID out of the INSERT and store the id the
		/// provider returns.
		/// </summary>
		public Package(DBProvider provider) : base(provider, "cstblPackage", "RowID", true) { }
		/// <summary>
		/// Both overloads hand the number to LoadOne as the RowID value and return null when no row
		/// matches.
		/// </summary>
		public static Package get_Instance(DBProvider provider, int rowID) { return (Package)RelationFactory.LoadOne(provider, typeof(Package), rowID); }
		public static Package get_Instance(DBProvider provider, long rowID) { return (Package)RelationFactory.LoadOne(provider, typeof(Package), rowID); }

		public int RowID
		{
			// I() reads the column named after this property; a DBNull or empty value reads as 0.
			get { return I(); }
			set { V(value); }
		}
		public string ProductName
		{
			get { return S(); }
			set { V(value); }
		}
		public string DisplayedProductName
		{
			get { return S(); }
			set { V(value); }
		}
		public string ProductVersion
		{
			get { return S(); }
			set { V(value); }
		}
		public string Manufacturer
		{
			get { return S(); }
			set { V(value); }
		}
		public string PackageApplicationName
		{
			get { return S(); }
			set { V(value); }
		}
		public string PackageTypeDescription
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>The request the package is registered for (asAMSAppRegistrations), null when none.</summary>
		public string ApplicationID
		{
			get
			{
				// RowID is appended to the SQL as number text, and the first column of the first
				// row comes back, so one registration row gives its GUID.
				object id = Provider.ExecuteScalar(System.Data.CommandType.Text, "SELECT AMSAppGUID FROM asAMSAppRegistrations WHERE PkgRowID_ = " + RowID);
				// With no registration row the result is null or DBNull, both turned into null.
				return id == null || id is DBNull ? null : id.ToString();
			}
		}
		public DateTime ImportDate
		{
			get { return D(); }
			set { V(value); }
		}
		public PackageType Flags
		{
			// A DBNull Flags column reads as 0, which is MSI.
			get { return (PackageType)I(); }
			set { V((int)value); }
		}
		public int NumConflicts
		{
			get { return I(); }
			set { V(value); }
		}
		public SoftwareRepositoryState SoftwareRepositoryFlag
		{
			// A DBNull column reads as 0, which is NotInSoftwareRepository.
			get { return (SoftwareRepositoryState)I(); }
			set { V((int)value); }
		}
	}

	/// <summary>Row of asAMSWorkflowProjects: the AdminStudio workflow project made for a phase of a request.</summary>
	[Serializable]
	public class asAMSWorkflowProjects : Relation
	{
		/// <summary>
		/// With a comma in the key, Insert generates no key, so the caller must set both columns;
		/// Update and Delete match on both.
		/// </summary>
		public asAMSWorkflowProjects(DBProvider provider) : base(provider, "asAMSWorkflowProjects", "AMSAppGUID_,AMSWFMjrItemGUID_") { }
		public static asAMSWorkflowProjects[] get_All_AmsApp_Instance(DBProvider provider, string applicationID)
		{
			// AMSAppGUID_ has no property here but is still filled from the row and readable
			// through GetValue; an empty array means no projects.
			return (asAMSWorkflowProjects[])RelationFactory.Load(provider, typeof(asAMSWorkflowProjects), "AMSAppGUID_", applicationID).ToArray(typeof(asAMSWorkflowProjects));
		}

		public string AMSWFMjrItemGUID_
		{
			get { return S(); }
			set { V(value); }
		}
		public int ASProjectID_
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of wftblUserWorkflows: an AdminStudio workflow.</summary>
	[Serializable]
	public class wftblUserWorkflows : Relation
	{
		/// <summary>
		/// Identity key: WorkflowID is assigned by the database on Insert.
		/// </summary>
		public wftblUserWorkflows(DBProvider provider) : base(provider, "wftblUserWorkflows", "WorkflowID", true) { }
		public static wftblUserWorkflows get_Instance(DBProvider provider, int workflowID) { return (wftblUserWorkflows)RelationFactory.LoadOne(provider, typeof(wftblUserWorkflows), workflowID); }

		public int WorkflowID
		{
			get { return I(); }
			set { V(value); }
		}
		public string Name
		{
			get { return S(); }
			set { V(value); }
		}
		public string UserName
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of wftblWorkflowTasks: a task of an AdminStudio workflow (Status 0: open).</summary>
	[Serializable]
	public class wftblWorkflowTasks : Relation
	{
		/// <summary>
		/// Two-column key: Update and Delete match WorkflowID and TaskID together, and Insert
		/// generates neither.
		/// </summary>
		public wftblWorkflowTasks(DBProvider provider) : base(provider, "wftblWorkflowTasks", "WorkflowID,TaskID") { }
		public static wftblWorkflowTasks[] get_All(DBProvider provider, int workflowID)
		{
			return (wftblWorkflowTasks[])RelationFactory.Load(provider, typeof(wftblWorkflowTasks), "WorkflowID", workflowID).ToArray(typeof(wftblWorkflowTasks));
		}

		public static wftblWorkflowTasks get_Instance(DBProvider provider, int workflowID, int taskID)
		{
			// Both key columns go into the filter, so at most one row is expected; null when it is
			// missing.
			Hashtable filter = new Hashtable();
			filter.Add("WorkflowID", workflowID);
			filter.Add("TaskID", taskID);
			ArrayList list = RelationFactory.Load(provider, typeof(wftblWorkflowTasks), filter);
			return list.Count > 0 ? (wftblWorkflowTasks)list[0] : null;
		}

		public int TaskID
		{
			get { return I(); }
			set { V(value); }
		}
		public string Description
		{
			get { return S(); }
			set { V(value); }
		}
		public int Status
		{
			// A DBNull Status also reads as 0, the open value.
			get { return I(); }
			set { V(value); }
		}
	}
}
