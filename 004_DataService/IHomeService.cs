namespace WFM.DataService
{
    /// <summary>
    /// The service of the home page; IBLogic hands it out as HomeService (its calls are ILogicService's).
    /// </summary>
    public interface IHomeService : ILogicService
    {
    }
}
