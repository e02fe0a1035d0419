/*
 * Gets the FNMS URL from a DarServiceLayer built from the current user and database provider.
 */
using WFM.Data.ViewModels;
using WFM.DARIntegration;
namespace WFM.DataService
{
    public class SessionService : LogicServiceBase<IReportService>, ISessionService
    {
        public string GetFNMSUrl(WFMUser loggedInUser)
        {
            IDAR darService = new DarServiceLayer(CurrentUser, dbProvider);
            return darService.GetFNMSUrl();
        }
    }
}
