/*
 * Computes SLA and elapsed times for one application from its audit trail. Initialize stores the
 * application, business minutes per day, weekend rule and holidays, then runs two queries that
 * fill per-item caches. Those caches hold business-time SLA and wall-clock elapsed time for
 * SLA-tracked workflow steps, elapsed time for workflow phases, and one running total of SLA
 * stoppage. The public getters read these caches (GetSlaTimeForPhase also queries child items), so
 * they return zero until Initialize has run. Business time counts a whole day as the configured
 * minutes and subtracts the days off found by GetTimeOff.
 */
using System;
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Text;

using AMSBusinessLayer;

namespace AdminStudio.Data.BusinessLayer
{
	#region SlaCalculator
	/// <summary>
	/// Summary description for SlaCaluclator.
	/// </summary>
	public class SlaCalculator
	{
		#region Fields
		/// <summary>
		/// Data access for every query; set once by the constructor and used by the load methods
		/// and GetSlaTimeForPhase.
		/// </summary>
		private DBProvider _provider;

		private AMSBusinessLayer.Application _application;
		/// <summary>
		/// Minutes counted as one business day; GetBusinessMinutesSpent and GetTimeOff scale whole
		/// days by it.
		/// </summary>
		private int _minutesPerDay;
		/// <summary>
		/// True counts Saturday and Sunday as working days, so GetTimeOff then only deducts
		/// holidays.
		/// </summary>
		private bool _includeWeekends;
		/// <summary>
		/// Holiday dates, matched by GetTimeOff against each day's ToShortDateString text; may be
		/// null.
		/// </summary>
		private Hashlist _holidays;
		
		// Cache for Step SLA
		private Dictionary<string, TimeSpan> _stepSlaCache = new System.Collections.Generic.Dictionary<string, System.TimeSpan>();

        // Cache for Step Elapsed Time
        private Dictionary<string, TimeSpan> _stepElapsedCache = new System.Collections.Generic.Dictionary<string, System.TimeSpan>();

        // Cache for Phase Elapsed Time
        private Dictionary<string, TimeSpan> _phaseElapsedCache = new System.Collections.Generic.Dictionary<string, System.TimeSpan>();

		// Cache for Stopage
		private TimeSpan _slaStopage = TimeSpan.Zero;
		#endregion

		/// <summary>
		/// Default Constructor
		/// </summary>
		public SlaCalculator(DBProvider provider)
		{
			// Only stores the provider; no data is loaded until Initialize is called.
			_provider = provider;
		}

		/// <summary>
		/// Initializer
		/// </summary>
		/// <param name="application"></param>
		/// <param name="businessMinutesPerDay"></param>
		/// <param name="includeWeekends"></param>
		/// <param name="holidays"></param>
		public void Initialize(AMSBusinessLayer.Application application, int businessMinutesPerDay, bool includeWeekends, Hashlist holidays)
		{
			_application = application;
			_minutesPerDay = businessMinutesPerDay;
			_includeWeekends = includeWeekends;
			_holidays = holidays;

			// Loading adds into the caches and _slaStopage without clearing them, so values from
			// an earlier call stay in the totals.
			LoadSlaData();
		}

		private void LoadSlaData()
		{
			LoadStepSla();
			LoadPhaseElapsed();
		}

		#region Load Step SLA Data
		private void LoadStepSla()
		{
			StringBuilder sqlBuilder = new StringBuilder();

			sqlBuilder.Append("SELECT at.AuditTablePK,at.AuditTypeCode,at.ChangedDate FROM AMS_AUDITTRAIL at, AMS_ApplicationItem ai,AMS_WFMinorItemTpl aw ");
			sqlBuilder.Append("WHERE at.ApplicationID=@ApplicationID ");
			// The application ID goes in as a parameter; the audit type codes in the text are the
			// numeric values of WFStep_Begin, WFStep_Complete, WFStep_Cancel, SLA_Start and
			// SLA_Stop.
			IDataParameter applicationParam = _provider.CreateParameter("@ApplicationID", _application.ApplicationID);

			// Track WFStep_Begin, WFStep_Complete and WFStep_Cancel and SLA_Start, SLA_Stop
			sqlBuilder.Append("AND (at.AuditTypeCode = 90 OR at.AuditTypeCode = 100 OR at.AuditTypeCode = 110 ");
			sqlBuilder.Append("OR at.AuditTypeCode = 400 OR at.AuditTypeCode = 401) ");

			// only select SLA tracking enabled steps
			sqlBuilder.Append("AND ai.ApplicationItemID = at.AuditTablePK ");
			sqlBuilder.Append("AND aw.WFMinorItemID = ai.ItemID ");
			// The joins keep only audit rows whose item's minor template has TrackSLA above zero,
			// and this applies to the SLA start and stop rows as well as the step rows.
			sqlBuilder.Append("AND aw.TrackSLA > 0 ");

			// Sorting by item and then by date puts each item's events in time order, which the
			// begin/end pairing in the loop below depends on.
			sqlBuilder.Append("ORDER BY at.AuditTablePK,at.ChangedDate");

			try
			{
				using(IDataReader reader = _provider.ExecuteDatareader(CommandType.Text, sqlBuilder.ToString(), new IDataParameter[] { applicationParam }))
				{
					// These hold the latest begin and end times across rows; MinValue means not
					// seen yet, and a pair is closed as soon as both sides are set.
					DateTime tStepBegin = DateTime.MinValue;
					DateTime tStepEnd = DateTime.MinValue;
					DateTime tSlaBegin = DateTime.MinValue;
					DateTime tSlaEnd = DateTime.MinValue;
					string applicationItemID = "";
					int nAuditTypeCode = 0;

					while(reader != null && reader.Read())
					{
						applicationItemID = reader["AuditTablePK"].ToString();
						nAuditTypeCode = Convert.ToInt32(reader["AuditTypeCode"]);

						if(nAuditTypeCode == (int)AuditTypeCode.WFStep_Begin)
						{
							tStepBegin = Convert.ToDateTime(reader["ChangedDate"], DateTimeFormatInfo.InvariantInfo);;
						}
						else if(nAuditTypeCode == (int)AuditTypeCode.SLA_Stop)
						{
							// A stoppage runs from SLA_Stop to the next SLA_Start, so the stop
							// time is the stoppage's begin.
							tSlaBegin = Convert.ToDateTime(reader["ChangedDate"], DateTimeFormatInfo.InvariantInfo);;
						}
						else if(nAuditTypeCode == (int)AuditTypeCode.SLA_Start)
						{
							tSlaEnd = Convert.ToDateTime(reader["ChangedDate"], DateTimeFormatInfo.InvariantInfo);;
						}
						else if(nAuditTypeCode == (int)AuditTypeCode.WFStep_Complete || 
								nAuditTypeCode == (int)AuditTypeCode.WFStep_Cancel)
						{
							tStepEnd = Convert.ToDateTime(reader["ChangedDate"], DateTimeFormatInfo.InvariantInfo);;
						}

						// calculate sla stopage only
						if(tSlaEnd != DateTime.MinValue && tSlaBegin !=DateTime.MinValue)
						{
							// Example with 480 minutes per day: a stop at Mon 10:00 and a start at
							// Wed 12:30 give a span of 2 days 2:30, which is 2*480+150 = 1110
							// business minutes before days off are subtracted.
							TimeSpan span = tSlaEnd.Subtract(tSlaBegin);
							TimeSpan timespentBusiness = GetBusinessMinutesSpent(span, _minutesPerDay);
							TimeSpan stageTimeSpentElapsed = GetBusinessMinutesSpent(span, (60*24));
							
							// Days off are counted from the day after the begin date over
							// span.Days days, so a span under one day never loses time here.
							TimeSpan timeOff = GetTimeOff(tSlaBegin, span.Days, _minutesPerDay, _includeWeekends, _holidays);
							if(timeOff != TimeSpan.Zero)
							{
								timespentBusiness = timespentBusiness.Subtract(timeOff);
							}
							
							// Stoppage from every item goes into one application-wide total, which
							// GetTimeForApplication later subtracts.
							_slaStopage = _slaStopage.Add(timespentBusiness);
							// reset variables
							tSlaBegin = DateTime.MinValue;
							tSlaEnd = DateTime.MinValue;
						}

						// calculate sla for each step
						if(tStepEnd != DateTime.MinValue && tStepBegin != DateTime.MinValue)
						{
							TimeSpan span = tStepEnd.Subtract(tStepBegin);
							TimeSpan timespentBusiness = GetBusinessMinutesSpent(span, _minutesPerDay);
							// Using 1440 minutes per day makes this the wall-clock span in whole
							// minutes with seconds dropped; for example, 1 day 0:05:40 becomes
							// 1445 minutes.
							TimeSpan stageTimeSpentElapsed = GetBusinessMinutesSpent(span, (60*24));

							TimeSpan timeOff = GetTimeOff(tStepBegin, span.Days, _minutesPerDay, _includeWeekends, _holidays);
							if(timeOff != TimeSpan.Zero)
							{
								timespentBusiness = timespentBusiness.Subtract(timeOff);
							}

							// An item may have several begin/end pairs, so its times add up rather
							// than replace the earlier pair.
							if(_stepSlaCache.ContainsKey(applicationItemID))
							{
								_stepSlaCache[applicationItemID] = _stepSlaCache[applicationItemID].Add(timespentBusiness);
								_stepElapsedCache[applicationItemID] = _stepElapsedCache[applicationItemID].Add(stageTimeSpentElapsed);
							}
							else
							{
								_stepSlaCache.Add(applicationItemID, timespentBusiness);
								_stepElapsedCache.Add(applicationItemID, stageTimeSpentElapsed);
							}

							// reset variables
							tStepBegin = DateTime.MinValue;
							tStepEnd = DateTime.MinValue;
						}
					}

					// calculate sla stopage only
					if(tSlaBegin != DateTime.MinValue && tSlaEnd == DateTime.MinValue)
					{
						// A stoppage with no SLA_Start yet is measured up to the value of
						// DateTimeHelper.GetUniversalDateTimeEx().
						DateTime end = DateTimeHelper.GetUniversalDateTimeEx();
						TimeSpan span = end.Subtract(tSlaBegin);
						TimeSpan timespentBusiness = GetBusinessMinutesSpent(span, _minutesPerDay);
							
						TimeSpan timeOff = GetTimeOff(tSlaBegin, span.Days, _minutesPerDay, _includeWeekends, _holidays);
						if(timeOff != TimeSpan.Zero)
						{
							timespentBusiness = timespentBusiness.Subtract(timeOff);
						}
						
						_slaStopage = _slaStopage.Add(timespentBusiness);
						tSlaBegin = DateTime.MinValue;
					}
				
					// last step has not finished
					if(tStepBegin != DateTime.MinValue && tStepEnd == DateTime.MinValue)
					{
						// An open step is measured the same way up to GetUniversalDateTimeEx and
						// charged to applicationItemID, the key of the last row read.
						DateTime end = DateTimeHelper.GetUniversalDateTimeEx();
						TimeSpan span = TimeSpan.Zero;

						if(tStepBegin != DateTime.MinValue)
						{
							span = end.Subtract(tStepBegin);
						}

						TimeSpan timespentBusiness = GetBusinessMinutesSpent(span, _minutesPerDay);
						TimeSpan timeOff = GetTimeOff(tStepBegin, span.Days, _minutesPerDay, _includeWeekends, _holidays);
						
						if(timeOff != TimeSpan.Zero)
						{
							timespentBusiness = timespentBusiness.Subtract(timeOff);
						}
						
						if(_stepSlaCache.ContainsKey(applicationItemID))
						{
							_stepSlaCache[applicationItemID] = _stepSlaCache[applicationItemID].Add(timespentBusiness);
							// On this path the raw span, seconds included, is stored as elapsed
							// time instead of the whole-minute value used for closed pairs.
							_stepElapsedCache[applicationItemID] = _stepElapsedCache[applicationItemID].Add(span);
						}
						else
						{
							_stepSlaCache.Add(applicationItemID, timespentBusiness);
							_stepElapsedCache.Add(applicationItemID, span);
						}

						tStepBegin = DateTime.MinValue;
					}
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion

		#region Load Phase Elapsed Time Data
		/// <summary>
		/// Uses the same pairing scheme as LoadStepSla, but for phases. Rows join the major item
		/// templates with no TrackSLA filter, and spans are plain wall-clock time with no
		/// business-day or stoppage adjustment.
		/// </summary>
		private void LoadPhaseElapsed()
		{
			StringBuilder sqlBuilder = new StringBuilder();

			sqlBuilder.Append("SELECT at.AuditTablePK,at.AuditTypeCode,at.ChangedDate FROM AMS_AUDITTRAIL at, AMS_ApplicationItem ai,AMS_WFMajorItemTpl aw ");
			sqlBuilder.Append("WHERE at.ApplicationID=@ApplicationID ");
			IDataParameter applicationParam = _provider.CreateParameter("@ApplicationID", _application.ApplicationID);
			sqlBuilder.Append("AND (at.AuditTypeCode = 500 OR at.AuditTypeCode = 501 OR at.AuditTypeCode = 502) ");
			sqlBuilder.Append("AND ai.ApplicationItemID = at.AuditTablePK ");
			sqlBuilder.Append("AND aw.WFMajorItemID = ai.ItemID ");
			sqlBuilder.Append("ORDER BY at.AuditTablePK,at.ChangedDate");

			try
			{
				using(IDataReader reader = _provider.ExecuteDatareader(CommandType.Text, sqlBuilder.ToString(), new IDataParameter[] { applicationParam }))
				{
					DateTime tPhaseBegin = DateTime.MinValue;
					DateTime tPhaseEnd = DateTime.MinValue;
					string applicationItemID = "";
				
					while(reader != null && reader.Read())
					{
						applicationItemID = reader["AuditTablePK"].ToString();
						int tmpTypeCode = Convert.ToInt32(reader["AuditTypeCode"]);
					
						if(tmpTypeCode == (int)(AuditTypeCode.WFPhase_Begin))
						{
							tPhaseBegin = Convert.ToDateTime(reader["ChangedDate"], DateTimeFormatInfo.InvariantInfo);;
						}
						else if(tmpTypeCode == (int)(AuditTypeCode.WFPhase_Complete) || 
								tmpTypeCode == (int)(AuditTypeCode.WFPhase_Cancel))
						{
							tPhaseEnd = Convert.ToDateTime(reader["ChangedDate"], DateTimeFormatInfo.InvariantInfo);;
						}

						// Both ends must be seen before a span is added; each item's phase spans
						// add up in _phaseElapsedCache.
						if(tPhaseBegin != DateTime.MinValue && tPhaseEnd != DateTime.MinValue)
						{
							TimeSpan span = tPhaseEnd.Subtract(tPhaseBegin);
							if(_phaseElapsedCache.ContainsKey(applicationItemID))
							{
								_phaseElapsedCache[applicationItemID] = _phaseElapsedCache[applicationItemID].Add(span);
							}
							else
							{
								_phaseElapsedCache.Add(applicationItemID, span);
							}
							// reset variables
							tPhaseBegin = DateTime.MinValue;
							tPhaseEnd = DateTime.MinValue;
						}
					}
					// An unfinished phase runs up to GetUniversalDateTimeEx and is charged to the
					// last row's item.
					if(tPhaseBegin != DateTime.MinValue && tPhaseEnd == DateTime.MinValue)
					{
						DateTime end = DateTimeHelper.GetUniversalDateTimeEx();
						TimeSpan span = end.Subtract(tPhaseBegin);
						if(_phaseElapsedCache.ContainsKey(applicationItemID))
						{
							_phaseElapsedCache[applicationItemID] = _phaseElapsedCache[applicationItemID].Add(span);
						}
						else
						{
							_phaseElapsedCache.Add(applicationItemID, span);
						}
						tPhaseBegin = DateTime.MinValue;
					}
				}
			}
			catch(Exception)
			{
			}        
		}
		#endregion

		#region Fetch SLA time for Application
		/// <summary>
		/// Calculate Total Time for an application.
		/// </summary>
		/// <returns></returns>
		public TimeSpan GetTimeForApplication()
		{
			// Example: step SLA totals of 600 and 300 minutes with 120 minutes of stoppage give
			// 780 minutes.
			TimeSpan totalElapsedSla = CalculateElapsedTimeForApplication();
			totalElapsedSla = totalElapsedSla.Subtract(_slaStopage);
			return totalElapsedSla;
		}

		private TimeSpan CalculateElapsedTimeForApplication()
		{
			// Adds the business-time SLA of every cached step; the phase cache is not part of this
			// total.
			TimeSpan totalElapsedSla = TimeSpan.Zero;
			foreach(TimeSpan element in _stepSlaCache.Values)
			{
				totalElapsedSla = totalElapsedSla.Add(element);
			}
			
			return totalElapsedSla;
		}

		/// <summary>
		/// Computes stoppage like LoadStepSla, but over all SLA_Stop and SLA_Start rows of the
		/// given application with no TrackSLA join. It uses the passed settings instead of the
		/// fields and returns the total without touching _slaStopage.
		/// </summary>
		private TimeSpan GetStopageTimeForApplication(
			string applicationID, 
			int nBusinessMinutesPerDay,
			bool bIncludeWeekends,
			Hashlist hlHolidays)
		{
			TimeSpan slaStopage = TimeSpan.Zero;

			try
			{
				// The enum values are formatted into the SQL text as integers; only the
				// application ID travels as a parameter.
				string sqlBounds = String.Format("SELECT AuditTypeCode,ChangedDate FROM AMS_AUDITTRAIL WHERE ApplicationID=@ApplicationID AND (AuditTypeCode = {0} OR AuditTypeCode = {1}) ORDER BY ChangedDate", 
					(int)(AuditTypeCode.SLA_Stop), (int)(AuditTypeCode.SLA_Start));
				IDataParameter applicationParam = _provider.CreateParameter("@ApplicationID", applicationID);

				using(IDataReader reader = _provider.ExecuteDatareader(CommandType.Text, sqlBounds, new IDataParameter[] { applicationParam }))
				{
					DateTime begin = DateTime.MinValue;
					DateTime end = DateTime.MinValue;

					while(reader != null && reader.Read())
					{
						int tmpTypeCode = Convert.ToInt32(reader["AuditTypeCode"]);

						if(tmpTypeCode == (int)AuditTypeCode.SLA_Stop)
						{
							begin = Convert.ToDateTime(reader["ChangedDate"], DateTimeFormatInfo.InvariantInfo);;
						}
						else if(tmpTypeCode == (int)AuditTypeCode.SLA_Start)
						{
							end = Convert.ToDateTime(reader["ChangedDate"], DateTimeFormatInfo.InvariantInfo);;
						}
						if(begin != DateTime.MinValue && end != DateTime.MinValue)
						{
							TimeSpan span = end.Subtract(begin);
							TimeSpan timespentBusiness = GetBusinessMinutesSpent(span, nBusinessMinutesPerDay);
						
							TimeSpan timeOff = GetTimeOff(
								begin, 
								span.Days, 
								nBusinessMinutesPerDay, 
								bIncludeWeekends, 
								hlHolidays);

							if(timeOff != TimeSpan.Zero)
							{
								timespentBusiness = timespentBusiness.Subtract(timeOff);
							}
							
							slaStopage = slaStopage.Add(timespentBusiness);
							// reset variables
							begin = DateTime.MinValue;
							end = DateTime.MinValue;
						}
					}
					if(begin != DateTime.MinValue && end == DateTime.MinValue)
					{
						DateTime endTime = DateTimeHelper.GetUniversalDateTimeEx();
						TimeSpan span = endTime.Subtract(begin);
						TimeSpan timespentBusiness = GetBusinessMinutesSpent(span, nBusinessMinutesPerDay);
						
						TimeSpan timeOff = GetTimeOff(begin, span.Days, nBusinessMinutesPerDay, bIncludeWeekends, hlHolidays);
						if(timeOff != TimeSpan.Zero)
						{
							timespentBusiness = timespentBusiness.Subtract(timeOff);
						}
						
						slaStopage = slaStopage.Add(timespentBusiness);
						begin = DateTime.MinValue;
					}
				}
			}
			catch(Exception)
			{
			}

			// If the query fails, the exception is swallowed and the total gathered so far is
			// returned.
			return slaStopage;
		}
		#endregion

    #region SLA and Elapsed for Phase and Steps
    /// <summary>
    /// Fetch SLA time for a phase. This adds up steps SLA grouped by the phase. If the phase has not been completed
    /// this method will return 0.
    /// </summary>
    /// <returns></returns>
    public TimeSpan GetSlaTimeForPhase(AMSBusinessLayer.ApplicationItem applicationItem)
    {
        // Finds the phase's child items through ParentID and sums their cached step SLA; children
        // without a cache entry, such as steps without SLA tracking, add nothing.
        TimeSpan total = TimeSpan.Zero;

        string sqlBounds = @"SELECT ApplicationItemID FROM AMS_ApplicationItem 
                            WHERE ParentID=@ParentID";
        IDataParameter parentParam = _provider.CreateParameter("@ParentID", applicationItem.ApplicationItemID);

        try
        {
            using (IDataReader reader = _provider.ExecuteDatareader(CommandType.Text, sqlBounds, new IDataParameter[] { parentParam }))
            {
                while (reader != null && reader.Read())
                {
                    if (_stepSlaCache.ContainsKey(reader["ApplicationItemID"].ToString()))
                    {
                        total = total.Add(_stepSlaCache[reader["ApplicationItemID"].ToString()]);
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        return total;
    }

    /// <summary>
    /// Fetch SLA time for a step. This adds up steps SLA grouped by the step. If the step has not been completed
    /// this method will return 0. 
    /// </summary>
    /// <returns></returns>
    public TimeSpan GetSlaTimeForStep(AMSBusinessLayer.ApplicationItem applicationItem)
    {
      TimeSpan total = TimeSpan.Zero;

      // Steps missing from the cache, for example ones never begun, return TimeSpan.Zero.
      if (_stepSlaCache.ContainsKey(applicationItem.ApplicationItemID))
      {
        total = total.Add(_stepSlaCache[applicationItem.ApplicationItemID]);
      }

      return total;
    }

    /// <summary>
    /// Fetch elapsed time for the phase. If the phase has not been completed this method will return 0.
    /// </summary>
    /// <param name="applicationItem"></param>
    /// <returns></returns>
    public TimeSpan GetElapsedTimeForPhase(AMSBusinessLayer.ApplicationItem applicationItem)
    {
        TimeSpan total = TimeSpan.Zero;

        // Reads only the cache filled by LoadPhaseElapsed; unknown items give TimeSpan.Zero.
        if (_phaseElapsedCache.ContainsKey(applicationItem.ApplicationItemID))
        {
            total = total.Add(_phaseElapsedCache[applicationItem.ApplicationItemID]);
        }

        return total;
    }

    /// <summary>
    /// Fetch elapsed time for the step. If the task has not be completed this
    /// method will return 0.
    /// </summary>
    /// <param name="applicationItem"></param>
    /// <returns></returns>
    public TimeSpan GetElapsedTimeForStep(AMSBusinessLayer.ApplicationItem applicationItem)
    {
        TimeSpan total = TimeSpan.Zero;

        // Returns wall-clock step time from _stepElapsedCache, not business time; unknown items
        // give TimeSpan.Zero.
        if (_stepElapsedCache.ContainsKey(applicationItem.ApplicationItemID))
        {
            total = total.Add(_stepElapsedCache[applicationItem.ApplicationItemID]);
        }

        return total;
    }
    #endregion

    /// <summary>
    /// Converts a span to minutes where each whole day counts as nBusinessMinutesPerDay, hours and
    /// minutes count in full, and seconds are dropped. Example: 2 days 3:15 at 480 gives 960+180+15
    /// = 1155 minutes, returned as 19:15.
    /// </summary>
    private TimeSpan GetBusinessMinutesSpent(TimeSpan tsTimeSpent, int nBusinessMinutesPerDay)
    {
      int days = tsTimeSpent.Days * nBusinessMinutesPerDay;
      days += tsTimeSpent.Hours * 60;
      days += tsTimeSpent.Minutes;

      return new TimeSpan(0, 0, days, 0, 0);
    }

    /// <summary>
    /// Returns the business time of non-working days: counts the off days among the nDays days
    /// after dtStartDate and multiplies by nBusinessMinutesPerDay.
    /// </summary>
    private TimeSpan GetTimeOff(
      DateTime dtStartDate, 
      int nDays, 
      int nBusinessMinutesPerDay, 
      bool bIncludeWeekends, 
      AMSBusinessLayer.Hashlist hlHolidays)
    {
      // Zero or negative day counts cost nothing, so spans shorter than a day are never reduced.
      if (nDays <= 0)
      {
        return TimeSpan.Zero;
      }

      // With weekends counted as working days only holidays matter, so a null or empty list ends
      // the check early.
      if (bIncludeWeekends)
      {
        if (hlHolidays == null)
        {
          return TimeSpan.Zero;
        }
        else if (hlHolidays.Count <= 0)
        {
          return TimeSpan.Zero;
        }
      }

      DateTime tmpTime = dtStartDate;
      int daysOff = 0;

      for (; nDays > 0; nDays--)
      {
        // The first checked day is the day after the start, so the start day itself is never
        // counted as off.
        tmpTime = tmpTime.AddDays(1);
        // Holidays must be stored in the current culture's short date format for this string match
        // to find them.
        string strToCompare = tmpTime.ToShortDateString();

        if (bIncludeWeekends)
        {
          if (hlHolidays.Contains(strToCompare))
          {
            daysOff++;
          }
        }
        else
        {
          // A holiday on a Saturday or Sunday is counted once, because the holiday test sits in
          // the else branch.
          if (tmpTime.DayOfWeek == DayOfWeek.Saturday || tmpTime.DayOfWeek == DayOfWeek.Sunday)
          {
            daysOff++;
          }
          else if (hlHolidays != null && hlHolidays.Contains(strToCompare))
          {
            daysOff++;
          }
        }
      }

      // Example: start on a Friday with nDays 3, weekends excluded and no holidays; Saturday and
      // Sunday are off, giving 2*480 = 960 minutes at 480 per day.
      return new TimeSpan(0, 0, daysOff * nBusinessMinutesPerDay, 0, 0);
    }
  }
	#endregion
}
