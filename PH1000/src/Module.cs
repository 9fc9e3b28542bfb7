/*
 * Registers Ph1000View with the region named by Settings.Default.MainRegion when Prism
 * initializes the module.
 */
using Infrastructure.Properties;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using PH1000.Views;

namespace PH1000
{
    public class Module : IModule
    {
        private readonly IRegionViewRegistry _regionViewRegistry;

        public Module(IRegionViewRegistry registry)
        {
            _regionViewRegistry = registry;
        }

        public void Initialize()
        {
            _regionViewRegistry.RegisterViewWithRegion(Settings.Default.MainRegion, typeof(Ph1000View));
        }
    }
}
