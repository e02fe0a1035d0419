/*
 * Loads, once in the constructor, the TotalTimeSpent minutes of every item of one application. It
 * keeps three totals: per item, per parent item, and for the whole application. ItemTotal then
 * answers from these caches without further queries.
 */
using System;
using System.Data;
using System.Collections.Generic;

using AMSBusinessLayer;

namespace AdminStudio.Data.BusinessLayer
{
	/// <summary>
	/// Time entered by users against the items of an application, totalled per item, per phase and for the application.
	/// </summary>
	public class UserEnteredTime
	{
		private DBProvider _provider;
		private string _applicationID;

		// Time per application item
		private Dictionary<string, TimeSpan> _userTimeCache = new Dictionary<string, TimeSpan>();

		// Time per parent item
		private Dictionary<string, TimeSpan> _phaseTimeCache = new Dictionary<string, TimeSpan>();

		private TimeSpan _totalApplciationTime = TimeSpan.Zero;

		public UserEnteredTime(DBProvider provider, string applicationID)
		{
			_provider = provider;
			_applicationID = applicationID;
			// The query runs during construction, and no exception from it is caught here.
			LoadUserEntereTime();
		}

		private void LoadUserEntereTime()
		{
			string sql = "SELECT ApplicationItemID,TotalTimeSpent,ParentID FROM AMS_ApplicationItem ai WHERE ai.ApplicationID = @ApplicationID AND TotalTimeSpent IS NOT NULL";
			IDataParameter applicationParam = _provider.CreateParameter("@ApplicationID", _applicationID);

			using (IDataReader reader = _provider.ExecuteDatareader(CommandType.Text, sql, new IDataParameter[] { applicationParam }))
			{
				while (reader != null && reader.Read())
				{
					// TotalTimeSpent is read as whole minutes; the query leaves out rows where it
					// is null.
					TimeSpan timeSpent = new TimeSpan(0, 0, Convert.ToInt32(reader["TotalTimeSpent"]), 0, 0);
					// A repeated ApplicationItemID would make Dictionary.Add throw and stop the
					// load.
					_userTimeCache.Add(reader["ApplicationItemID"].ToString(), timeSpent);
					_totalApplciationTime = _totalApplciationTime.Add(timeSpent);

					// Items with a null ParentID count toward the application total but toward no
					// parent.
					if (!Convert.IsDBNull(reader["ParentID"]))
					{
						string parentID = reader["ParentID"].ToString();
						if (_phaseTimeCache.ContainsKey(parentID))
						{
							_phaseTimeCache[parentID] = _phaseTimeCache[parentID].Add(timeSpent);
						}
						else
						{
							_phaseTimeCache.Add(parentID, timeSpent);
						}
					}
				}
			}
		}

		public TimeSpan ApplicationTotal
		{
			get { return _totalApplciationTime; }
		}

		public TimeSpan ItemTotal(string applicaitonItemId)
		{
			// Parent totals are checked first, so an item that has children returns their summed
			// time instead of its own. Example: children with 30 and 45 minutes make the parent
			// return 75.
			if (_phaseTimeCache.ContainsKey(applicaitonItemId))
			{
				return _phaseTimeCache[applicaitonItemId];
			}

			if (_userTimeCache.ContainsKey(applicaitonItemId))
			{
				return _userTimeCache[applicaitonItemId];
			}

			return TimeSpan.Zero;
		}
	}
}
