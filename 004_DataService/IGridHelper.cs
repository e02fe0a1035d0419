using System.Collections.Generic;
using WFM.Data;

namespace WFM.DataService
{
    /// <summary>
    /// Layouts are string key/value pairs stored per person ID. Saving reports success only as a
    /// bool.
    /// </summary>
    public interface IGridHelper : ILogicService
    {
        /// <summary>
        /// Gets the user grid layouts.
        /// </summary>
        /// <param name="personid">The personid.</param>
        IEnumerable<KeyValuePair<string, string>> GetUserGridLayouts(string personid);

        /// <summary>
        /// Saves the user grid layouts.
        /// </summary>
        /// <param name="userLayoutSettings">The user layout settings.</param>
        /// <param name="personid">The personid.</param>
        bool StoreUserGridLayouts(IEnumerable<KeyValuePair<string, string>> userLayoutSettings, string personid);
    }
}
