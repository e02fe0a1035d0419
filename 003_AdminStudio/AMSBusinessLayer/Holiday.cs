using System;
using System.Data;

namespace AMSBusinessLayer
{
	/// <summary>A holiday of a project (AMS_Holidays); Date is the day's short date text, as SLA calculations compare it.</summary>
	[Serializable]
	public class Holiday
	{
		public Holiday(string name, DateTime date)
		{
			Name = name;
			// ToShortDateString follows the current thread culture, so holidays are only
			// comparable with dates formatted under the same culture.
			Date = date.ToShortDateString();
		}

		public Holiday(DataRow row)
		{
			Name = Convert.ToString(row["HolidayName"]);
			Date = Convert.ToDateTime(row["HolidayDate"]).ToShortDateString();
			// HolidayID is optional; when the column is absent or DBNull, ID stays 0.
			if (row.Table.Columns.Contains("HolidayID") && row["HolidayID"] != DBNull.Value)
				ID = Convert.ToInt32(row["HolidayID"]);
		}

		public int ID { get; set; }
		public string Name { get; set; }
		public string Date { get; set; }
	}
}
