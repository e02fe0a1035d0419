/*
 * Converts calendar settings between the view model and the SLAHolidays business object. Save
 * copies workday length, weekend flag and holidays onto a new SLAHolidays and reports whether
 * UpdateHolidays succeeded; EditCalenderSettings reads them back into a fresh model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;

using AdminStudio.Data;
using AMSBusinessLayer;
using WFM.Data.ViewModels;
using WFM.Data;
using static WFM.Data.WFMEnums;

namespace WFM.DataService
{
    /// <summary>
    /// class contains methods to save and edit calender settings
    /// </summary>
    public class CalenderSettingService : LogicServiceBase<ICalenderSettingService>, ICalenderSettingService
    {
        /// <summary>
        /// Save calender settings and its holidays list.
        /// </summary>
        /// <param name="calenderSettingsModel"></param>
        /// <returns></returns>
        public bool Save(CalenderSettingsModel calenderSettingsModel)
        { 
            SLAHolidays slaHolidays = new SLAHolidays(this.dbProvider);
            int hours = Convert.ToInt32(calenderSettingsModel.Hours);
            int mins = Convert.ToInt32(calenderSettingsModel.Minutes);
            // Work day length is kept in minutes; 8 hours and 30 minutes give 8 * 60 + 30 = 510.
            int totalMins = hours * 60 + mins;
            slaHolidays.WorkDayLength = totalMins;
            slaHolidays.ExcludeWeekends = calenderSettingsModel.ExcludeWeekends;
            ArrayList holidays = new ArrayList();
            // With no holidays the list stays empty and is still passed to UpdateHolidays.
            if (calenderSettingsModel.holidayInfo != null && calenderSettingsModel.holidayInfo.Count > 0)
            {
                foreach (HolidayInfo holiday in calenderSettingsModel.holidayInfo)
                {
                    holidays.Add(new Holiday(holiday.Name, Convert.ToDateTime(holiday.Date)));
                }
            }
            // The returned flag is exactly UpdateHolidays' result.
            if (slaHolidays.UpdateHolidays(holidays))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Get calender settings of a company
        /// </summary>
        /// <returns></returns>
        public CalenderSettingsModel EditCalenderSettings()
        {            
            CalenderSettingsModel calenderSettingsModel = new CalenderSettingsModel();
            ArrayList holidays = new ArrayList();
            SLAHolidays slaHolidays = new SLAHolidays(this.dbProvider);
            ICollection holList = slaHolidays.Holidays;
            int totalMins = slaHolidays.WorkDayLength;
            // A company length of zero or less falls back to the global length.
            if (totalMins <= 0)
            {
                totalMins = slaHolidays.GlobalWorkDayLength;
            }
            // Splits minutes back into hours and minutes: 510 gives m = 30 and h = (510 - 30) / 60
            // = 8.
            int m = totalMins % 60;
            int h = (totalMins - m) / 60;
            // Casting an int to an enum does not check range, so a number with no matching member
            // is kept as it is.
            calenderSettingsModel.Hours = (Hours)h;
            calenderSettingsModel.Minutes = (Minutes)m;
            calenderSettingsModel.ExcludeWeekends = slaHolidays.ExcludeWeekends;
            foreach (Holiday holiday in slaHolidays.Holidays)
            {
                HolidayInfo holidayInfo = new HolidayInfo();
                holidayInfo.ID = holiday.ID;
                holidayInfo.Name = holiday.Name;
                holidayInfo.Date = holiday.Date;
                calenderSettingsModel.holidayInfo.Add(holidayInfo);
            }
            return calenderSettingsModel;
        }
    }
}
