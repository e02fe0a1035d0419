using System.Collections.Generic;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    ///<summary>
    ///TimeOff user data service contract.
    ///</summary>
    public interface ITimeOffService : ILogicService
    {
        /// <summary>
        /// Gets the time off data.
        /// </summary>
        IEnumerable<TimeOff> GetTimeOffData(bool all = true);

        /// <summary>
        /// Adds the time off.
        /// </summary>
        /// <param name="timeOff">The time off.</param>
        int AddTimeOff(TimeOff timeOff);

        /// <summary>
        /// Updates the time off.
        /// </summary>
        /// <param name="timeOff">The time off.</param>
        /// <param name="isDaterangeExists">if set to <c>true</c> [is daterange exists].</param>
        int UpdateTimeOff(TimeOff timeOff, bool isDaterangeExists = false);

        /// <summary>
        /// Deletes the time off.
        /// </summary>
        /// <param name="timeOffIds">The timeOffIds.</param>
        int DeleteTimeOff(string timeOffIds);

        /// <summary>
        /// Determines whether [is time off exist] [the specified time off].
        /// </summary>
        /// <param name="timeOff">The time off.</param>
        bool IsTimeOffExist(TimeOff timeOff);

        /// <summary>
        /// Determines whether [is user exists].
        /// </summary>
        /// <param name="timeoffUser">The timeoff user.</param>
        bool IsUserExists(ref TimeOff timeoffUser);

        /// <summary>
        /// Gets the time off.
        /// </summary>
        /// <param name="personId">The person id.</param>
        /// /// <param name="period">start date of the week.0: current or future only, 1: next two weeks, 2 : all time off</param>
        string GetTimeOff(string personId, int period = 0);
    }
}
