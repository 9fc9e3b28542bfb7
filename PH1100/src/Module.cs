/*
 * Prism module that registers Ph1100View with the region named by the MainRegion setting.
 */
using Infrastructure.Properties;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using PH1100.Views;

namespace PH1100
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
            _regionViewRegistry.RegisterViewWithRegion(Settings.Default.MainRegion, typeof(Ph1100View));
        }
    }
}
