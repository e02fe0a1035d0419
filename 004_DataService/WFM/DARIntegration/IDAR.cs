using WFM.Data.ViewModels;

namespace WFM.DARIntegration
{
    /// <summary>
    /// The DAR (application rationalization) logic over the FlexNet Manager Suite inventory the database
    /// holds in its DAR_Fnms* views.
    /// </summary>
    public interface IDAR
    {
        /// <summary>The address of the FlexNet Manager Suite web site.</summary>
        string GetFNMSUrl();

        /// <summary>When the inventory was last taken over from FlexNet Manager Suite.</summary>
        string GetLastFNMSSyncDateTime();

        /// <summary>Stores a project's filter, target platforms and package formats.</summary>
        void StoreARProject(DarProject project);

        /// <summary>Adds the applications the project's filter selects (less its black list) to the applications to rationalize.</summary>
        void ProcessFilteredApps(string projectId);

        /// <summary>Locks an application of a project while a workflow handles it, or unlocks it.</summary>
        void LockDarApplication(string projectId, string softwareTitleId, string evidenceId, bool unlock);
    }
}
