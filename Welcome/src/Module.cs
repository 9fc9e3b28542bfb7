/*
 * Adds the welcome view to the main region once the module loads; the container supplies the
 * region view registry.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Welcome.View;

namespace Welcome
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
            // Registered by type, so the region creates the view itself.
            _registry.RegisterViewWithRegion(Infrastructure.Properties.Settings.Default.MainRegion, typeof(WelcomeView));
        }
    }
}
