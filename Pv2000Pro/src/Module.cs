/*
 * Registers Pv2000ProView with the region named by Settings.Default.MainRegion when Prism
 * initializes the module, so the view appears once that region exists.
 */
using Infrastructure.Properties;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Pv2000Pro.Views;

namespace Pv2000Pro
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
            _regionViewRegistry.RegisterViewWithRegion(Settings.Default.MainRegion, typeof(Pv2000ProView));
        }
    }
}
