/*
 * Holds calendar settings for a form: a time of day as hour and minute enums, a weekend flag, the
 * holiday list, and string fields for selected keys and new holidays. The constructor starts the
 * holiday list empty, so it is not null on a new model.
 */
using System;
using System.Collections.Generic;
using WFM.CommonHelper.DataAnotation;
using WFM.CommonHelper.Helperclasses;

namespace WFM.Data.ViewModels
{
    public class CalenderSettingsModel
    {
        public CalenderSettingsModel()
        {
            this.holidayInfo = new List<HolidayInfo>();
        }
        public WFMEnums.Hours Hours { get; set; }

        public WFMEnums.Minutes Minutes { get; set; }

        public bool ExcludeWeekends { get; set; }

        public IList<HolidayInfo> holidayInfo { get; set; }

        public string SelectedKeys { get; set; }

        public string NewHolidays { get; set; }

        public DateTime? HolidayDateTime { get; set; }
    }
}
