using System;

namespace WFM.Data.ViewModels
{
    /// <summary>A holiday of a company's or project's SLA calendar as the calendar screens show and send it.</summary>
    [Serializable]
    public class HolidayInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Kept as text, so the date format is whatever the screens send.
        /// </summary>
        public string Date { get; set; }
    }
}
