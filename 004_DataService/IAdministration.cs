namespace WFM.DataService
{
    /// <summary>
    /// The service for the database settings the administrator can change; IBLogic hands it out as Administrator
    /// (its calls are ILogicService's).
    /// </summary>
    public interface IAdministration : ILogicService
    {
    }
}
