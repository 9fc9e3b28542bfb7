/*
 * The program's start. It seeds the settings and the device list on first start, loads the
 * settings, builds the container and the service locator with the event aggregator and the region
 * view registry, initializes every module, starts the auto-save on the UI thread and shows the
 * shell. On exit the settings are written back.
 */
using System;
using System.Linq;
using System.Windows;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace Shell
{
    public partial class App : Application
    {
        /// <summary>
        /// Every module of the program.
        /// </summary>
        private static readonly Type[] Modules =
        {
            typeof(Welcome.Module),
            typeof(Rs485.Module),
            typeof(PH1000.Module),
            typeof(Ep3000.Module),
            typeof(Ep2000Pro.Module),
            typeof(PH1100.Module),
            typeof(Pv2000Pro.Module)
        };

        private DataAutoSave _autoSave;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (AppParamsServer.Retrieve() == null)
                AppParamsServer.IniAppParams();
            if (!new DevicesServer().Retrieve().Any())
                DevicesServer.IniDevices();
            AppParamsServer.DefaultParam = AppParamsServer.Retrieve();

            var container = new UnityContainer();
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            var registry = new RegionViewRegistry();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IRegionViewRegistry>(registry);
            foreach (var module in Modules)
            {
                ((IModule)container.Resolve(module)).Initialize();
            }

            _autoSave = DataAutoSave.Instance;
            new ShellWindow(container, registry).Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            AppParamsServer.Update(AppParamsServer.DefaultParam);
            base.OnExit(e);
        }
    }
}
