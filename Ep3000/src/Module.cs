/*
 * Registers the EP3000 view with the main region named in the application settings when Prism
 * initializes the module, so the view appears in that region.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Infrastructure.Properties;

namespace Ep3000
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
            _registry.RegisterViewWithRegion(Settings.Default.MainRegion, typeof(View.Ep3000View));
        }
    }
}
