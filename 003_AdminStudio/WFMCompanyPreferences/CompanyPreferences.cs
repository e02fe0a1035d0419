/*
 * Resolves a company id once, in the constructor, by trying the person, then the request
 * (application), then the contract; each lookup runs only when the earlier one gave nothing.
 * GetPreferenceValue then reads a preference by name: first the company's own row, unless
 * globalOnly was passed or no company was found, then the global row. It caches each answer by
 * name for the life of the object, empty answers included. Dispose only clears that cache; the
 * DBProvider is not released here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AdminStudio.Data;

namespace WFMCompanyPreferences
{
	/// <summary>
	/// Preferences of one company (AMS_CompanyPreferences), falling back to the global ones
	/// (AMS_GlobalCompanyPreferences). The company is the person's, else the request's, else the project's.
	/// </summary>
	public class CompanyPreferences : IDisposable
	{
		private readonly DBProvider m_oDbProvider;
		private readonly string m_strCompanyID;
		private readonly bool m_bGlobalOnly;
		/// <summary>
		/// Names that differ only in case share one cache entry, so the first spelling asked
		/// decides the value later spellings get.
		/// </summary>
		private Dictionary<string, string> m_oValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public CompanyPreferences(DBProvider dbProvider, string personID, string applicationID, string contractID, bool globalOnly)
		{
			m_oDbProvider = dbProvider;
			m_bGlobalOnly = globalOnly;
			if (!string.IsNullOrEmpty(personID))
				m_strCompanyID = CompanyOf("SELECT CompanyID FROM AMS_Person WHERE PersonID = @ID", personID);
			// A person whose CompanyID is NULL falls through to the request. For example, a valid
			// personID with no company plus an applicationID uses the application's company.
			if (string.IsNullOrEmpty(m_strCompanyID) && !string.IsNullOrEmpty(applicationID))
				m_strCompanyID = CompanyOf("SELECT CompanyID FROM AMS_Application WHERE ApplicationID = @ID", applicationID);
			if (string.IsNullOrEmpty(m_strCompanyID) && !string.IsNullOrEmpty(contractID))
				m_strCompanyID = CompanyOf("SELECT CompanyID FROM AMS_Contracts WHERE ContractID = @ID", contractID);
		}

		private string CompanyOf(string sql, string id)
		{
			object o = m_oDbProvider.ExecuteScalar(CommandType.Text, sql, m_oDbProvider.CreateParameter("@ID", id));
			// A missing row and a NULL column both give null, so the constructor's chain moves on
			// to the next id.
			return o == null || o == DBNull.Value ? null : Convert.ToString(o);
		}

		/// <summary>The preference's value for the company, else its global value, else an empty string.</summary>
		public string GetPreferenceValue(string preferenceName)
		{
			string value;
			// Cached empty strings are returned as well, so an unset preference costs one query
			// per instance, not one per call.
			if (m_oValues.TryGetValue(preferenceName, out value))
				return value;

			object o = null;
			if (!m_bGlobalOnly && !string.IsNullOrEmpty(m_strCompanyID))
				o = m_oDbProvider.ExecuteScalar(CommandType.Text,
					"SELECT PreferenceValue FROM AMS_CompanyPreferences WHERE CompanyID = @CompanyID AND PreferenceName = @Name",
					m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID), m_oDbProvider.CreateParameter("@Name", preferenceName));
			// Also taken when a company row exists but its PreferenceValue is NULL, not only when
			// there is no company row.
			if (o == null || o == DBNull.Value)
				o = m_oDbProvider.ExecuteScalar(CommandType.Text,
					"SELECT PreferenceValue FROM AMS_GlobalCompanyPreferences WHERE PreferenceName = @Name",
					m_oDbProvider.CreateParameter("@Name", preferenceName));
			value = o == null || o == DBNull.Value ? string.Empty : Convert.ToString(o);
			m_oValues[preferenceName] = value;
			return value;
		}

		public void Dispose()
		{
			// The object stays usable after Dispose; the next reads just query the database again.
			m_oValues.Clear();
		}
	}
}
