/*
 * Contract for a distribution back end, where each method returns the path of one of its pages.
 */
namespace AdminStudio.ProviderBase
{
	public abstract class DistributionProvider
	{
		public abstract string GetProviderSettingsPage();
		public abstract string GetPackageCreationPage();
		public abstract string GetPackageModifyPage();
		public abstract string GetPackageStatusPage();
		public abstract string GetPackageDeletePage();
	}
}
