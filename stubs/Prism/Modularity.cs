/*
 * Stand-in for Prism 4's module contract and region view registry (see ViewModel.cs). Modules
 * register view types by region name; the shell reads them back to build the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionViewRegistry
    {
        void RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionViewRegistry : IRegionViewRegistry
    {
        private readonly List<KeyValuePair<string, Type>> _registrations = new List<KeyValuePair<string, Type>>();

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            _registrations.Add(new KeyValuePair<string, Type>(regionName, viewType));
        }

        /// <summary>
        /// The view types registered for the region, in registration order.
        /// </summary>
        public IEnumerable<Type> GetViewTypes(string regionName)
        {
            return _registrations.Where(r => r.Key == regionName).Select(r => r.Value).ToList();
        }
    }
}
