using System;
using System.Collections;
using System.Data;
using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>The directory services (AMS_DirectoryServices) users can sign in against.</summary>
	public static class DirectoryServiceManager
	{
		/// <summary>DirectoryServiceID -> DirectoryServiceName of every directory service.</summary>
		public static Hashtable GetAllDirectoryServices(DBProvider provider)
		{
			// A Hashtable keeps no order, so the ORDER BY is lost; callers that list names must
			// sort them.
			Hashtable result = new Hashtable();
			using (IDataReader reader = provider.ExecuteDatareader(CommandType.Text,
				"SELECT DirectoryServiceID, DirectoryServiceName FROM AMS_DirectoryServices ORDER BY DirectoryServiceName"))
			{
				while (reader != null && reader.Read())
					result[Convert.ToString(reader["DirectoryServiceID"])] = Convert.ToString(reader["DirectoryServiceName"]);
			}
			return result;
		}

		/// <summary>DirectoryServiceID -> DirectoryServiceName of the directory services offered at sign-in.</summary>
		public static Hashtable GetDirectoryServicesForAuthentication(DBProvider provider)
		{
			// Every stored service is offered, the same set GetAllDirectoryServices returns.
			return GetAllDirectoryServices(provider);
		}

		/// <summary>IDs of the directory services of a client's Windows domain.</summary>
		public static ArrayList GetDirectoryServicesForClientAuthentication(DBProvider provider, string domainName)
		{
			ArrayList result = new ArrayList();
			// The client domain matches either DomainName or the service name. A null domain is
			// sent as an empty string.
			using (IDataReader reader = provider.ExecuteDatareader(CommandType.Text,
				"SELECT DirectoryServiceID FROM AMS_DirectoryServices WHERE DomainName = @DomainName OR DirectoryServiceName = @DomainName",
				provider.CreateParameter("@DomainName", domainName ?? string.Empty)))
			{
				while (reader != null && reader.Read())
					result.Add(Convert.ToString(reader["DirectoryServiceID"]));
			}
			return result;
		}
	}
}
