/*
 * The PH1000 monitor; its Ph1000Vm polls the device on MainTimer, which Stop and Begin pause and
 * resume when the shell leaves and enters the view.
 */
using System.Windows.Controls;
using Infrastructure.Interface;
using PH1000.ViewModules;

namespace PH1000.Views
{
    public partial class Ph1000View : UserControl, IResourceReleaser
    {
        public Ph1000View()
        {
            InitializeComponent();
            DataContext = new Ph1000Vm();
        }

        public void Stop()
        {
            var vm = DataContext as Ph1000Vm;
            if (vm != null && vm.MainTimer.IsEnabled)
            {
                vm.MainTimer.Stop();
            }
        }

        public void Begin()
        {
            var vm = DataContext as Ph1000Vm;
            if (vm != null && !vm.MainTimer.IsEnabled)
            {
                vm.MainTimer.Start();
            }
        }
    }
}
