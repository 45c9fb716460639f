using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ModuleLandingPage;
using Prism.Ioc;
using Prism.Regions;

namespace ReadingsCapture
{
    /// <summary>
    /// The program's start. It does the host's part that Prism would do for the capture screen:
    /// a main window holding the region "LandingPageRegion", and the module's RegisterTypes then
    /// OnInitialized, which puts the capture view into that region. It also starts the log that
    /// the libraries write to.
    /// </summary>
    public class Program : IRegionManager, IContainerRegistry, IContainerProvider
    {
        private readonly Dictionary<string, ContentControl> regions = new Dictionary<string, ContentControl>();

        [STAThread]
        public static void Main()
        {
            Velnotix.Logging.Logging.StartLogging();
            var application = new Application();
            var landingPageRegion = new ContentControl();
            var host = new Program();
            host.regions["LandingPageRegion"] = landingPageRegion;

            var module = new ModuleLandingPageModule(host);
            module.RegisterTypes(host);
            module.OnInitialized(host);

            application.Run(new Window { Title = "Readings Capture", Content = landingPageRegion });
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            regions[regionName].Content = Activator.CreateInstance(viewType);
            return this;
        }

        /// <summary>
        /// Nothing navigates between views in this program, so there is nothing to record.
        /// </summary>
        public void RegisterForNavigation<TView>()
        {
        }
    }
}
