/*
 * The main window: the device list, the toolbar of the global commands and the main region. A
 * switch stops the view it leaves, clears the global commands, makes the chosen module current,
 * builds the view that module registered for the main region and begins it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Interface;
using Infrastructure.Properties;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Shell
{
    public partial class ShellWindow : Window
    {
        private readonly IUnityContainer _container;
        private readonly RegionViewRegistry _registry;

        public ShellWindow(IUnityContainer container, RegionViewRegistry registry)
        {
            _container = container;
            _registry = registry;
            InitializeComponent();
            DeviceBox.ItemsSource = new DevicesServer().Retrieve();
            ShowModule(AppParamsServer.DefaultParam.DefaultModule);
        }

        private void DeviceBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowModule(ModuleServices.GetModuleName((string)DeviceBox.SelectedItem));
        }

        /// <summary>
        /// A device whose module the program does not hold leaves the current view as it is.
        /// </summary>
        private void ShowModule(string moduleName)
        {
            var viewType = _registry.GetViewTypes(Settings.Default.MainRegion)
                .FirstOrDefault(t => t.Assembly.GetName().Name == moduleName);
            if (viewType == null)
                return;
            (MainRegion.Content as IResourceReleaser)?.Stop();
            GlobalCommands.ClearCommands();
            ModuleServices.CurrentModule = moduleName;
            var view = _container.Resolve(viewType);
            MainRegion.Content = view;
            (view as IResourceReleaser)?.Begin();
        }
    }
}
