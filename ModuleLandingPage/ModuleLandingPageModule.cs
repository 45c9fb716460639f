/*
 * Prism module that, once loaded, shows the capture-procedure view in the landing page region and
 * registers that view so region navigation can request it by name.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using ModuleLandingPage.Views;

namespace ModuleLandingPage
{
    public class ModuleLandingPageModule : IModule
    {
        private readonly IRegionManager _regionManager;
        public ModuleLandingPageModule(IRegionManager RegionManager)
        {
            _regionManager = RegionManager;
        }
        /// <summary>
        /// Prism runs this after RegisterTypes; the region string must match the name given to the
        /// region where it is declared.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Set up region navigation.
            _regionManager.RegisterViewWithRegion("LandingPageRegion", typeof(ViewCaptureProcedure));
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register Views for Navigation.
            containerRegistry.RegisterForNavigation<ViewCaptureProcedure>();
        }
    }
}
