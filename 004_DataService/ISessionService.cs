using WFM.Data.ViewModels;

namespace WFM.DataService
{
    public interface ISessionService : ILogicService
    {
        /// <summary>
        /// Returns an FNMS URL as a string for the given user.
        /// </summary>
        string GetFNMSUrl(WFMUser loggedInUser);
    }
}
