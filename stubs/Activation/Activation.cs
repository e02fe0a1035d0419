// Stand-in for AdminStudio's licence check (AdminStudio.Global.Activation, backed by Flexera's licence server,
// which can't be had here). The check stays in force: no licence is ever found, so every feature is refused.
namespace AdminStudio.Global
{
    public sealed class Activation
    {
        /// <summary>Licensed features the code asks about.</summary>
        public enum Feature
        {
            None, AS, AdminStudio, AdminStudioConsole, ConflictSolver, Customer, DataServicer, Deployment, ESBase,
            MultipleCompanyLevels, Native_Inventory, PackageExpert, ProfessionalEdition, RemoteControl, ReportingOnly,
            S4, ServiceDesk, SpecialEditionLite, ThreeLevelPartnerPreferences, UseFSCWForSC, UseToolFSCWForST, Vendor,
            WFM, WFM_GoldenMaster, WM, Workflow
        }

        private static readonly Activation instance = new Activation();

        private Activation() { }

        public static Activation Instance { get { return instance; } }

        /// <summary>No licence server answers here, so no feature is licensed.</summary>
        public bool IsAvailable(Feature feature) { return false; }

        public bool IsWFMActivated { get { return false; } }
        public bool IsDARActivated { get { return false; } }
        public bool IsAESActivated { get { return false; } }
        public bool IsASIntegration { get { return false; } }
    }
}
