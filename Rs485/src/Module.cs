/*
 * Prism module that, when initialized, registers Rs485View with the region named by the MainRegion
 * setting, so the view is shown in that region.
 */
using Infrastructure.Properties;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Rs485.Views;

namespace Rs485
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
            _regionViewRegistry.RegisterViewWithRegion(Settings.Default.MainRegion, typeof(Rs485View));
        }

    }
}
