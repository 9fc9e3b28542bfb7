/*
 * Uses the shared Ep3000ViewModel instance as the data context and gives it start and stop hooks:
 * Begin starts the view model's timer, and Stop disposes the view model and clears its reading.
 * Loading the view runs the view model's ViewLoadedCommand.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Interface;

namespace Ep3000.View
{
    /// <summary>
    /// Ep3000View.xaml 的交互逻辑
    /// </summary>
    public partial class Ep3000View : UserControl, IResourceReleaser
    {
        public Ep3000View()
        {
            InitializeComponent();
            DataContext = ViewModel.Ep3000ViewModel.Instance;
            Loaded += (s, e) => ((ViewModel.Ep3000ViewModel)DataContext).ViewLoadedCommand.Execute();
        }

        #region Implementation of IResourceReleaser

        public void Stop()
        {
            var vm = DataContext as ViewModel.Ep3000ViewModel;
            if (vm != null)
            {
                // Clearing Device after Dispose also runs its setter, which rebuilds the diagram
                // in its all-Normal form and passes null to DataAutoSave.
                vm.Dispose();
                vm.Device = null;
            }
        }

        #endregion

        #region Implementation of IProtRefreshable

        public void Begin()
        {
            var vm =DataContext as ViewModel.Ep3000ViewModel;
            vm?.BeginTimer();
        }

        #endregion
    }
}
