using AdminStudio.Data;

namespace WFM.DataService
{
    /// <summary>
    /// Interface for creating an AS Intregrator
    /// </summary>
    public interface IIntegrationFactory
    {
        /// <summary>
        /// Gets or sets the WF major item identifier.
        /// </summary>
        /// <value>
        /// The WF major item identifier.
        /// </value>
        string WFMajorItemID { get; set; }
        /// <summary>
        /// Gets or sets the WF minor item identifier.
        /// </summary>
        /// <value>
        /// The WF minor item identifier.
        /// </value>
        string WFMinorItemID { get; set; }
        /// <summary>
        /// Gets or sets the appld.
        /// </summary>
        /// <value>
        /// The appld.
        /// </value>
        string Appld { get; set; }
        /// <summary>
        /// Gets or sets the m o database provider.
        /// </summary>
        /// <value>
        /// The m o database provider.
        /// </value>
        DBProvider m_oDbProvider { get; set; }
        /// <summary>
        /// Creators the integrator.
        /// </summary>
        IASIntegrator CreatorIntegrator();
    }
}
