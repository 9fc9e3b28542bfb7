/*
 * Registers the EP2000 Pro view with the main region named in the application settings when Prism
 * initializes the module, so the view appears in that region.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Infrastructure.Properties;

namespace Ep2000Pro
{
    public class Module : IModule
    {
        private readonly IRegionViewRegistry _registry;

        public Module(IRegionViewRegistry registry)
        {
            _registry = registry;
        }

        public void Initialize()
        {
            _registry.RegisterViewWithRegion(Settings.Default.MainRegion, typeof(View.Ep2000View));
        }
    }
}
