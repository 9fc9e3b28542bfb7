/*
 * Uses the shared Ep2000ViewModel instance as the data context, runs its ViewLoadedCommand when
 * loaded and gives it start and stop hooks: Begin starts its timer, Stop disposes it and clears
 * its reading.
 */
using System.Windows.Controls;
using Infrastructure.Interface;

namespace Ep2000Pro.View
{
    /// <summary>
    /// Ep2000View.xaml 的交互逻辑
    /// </summary>
    public partial class Ep2000View : UserControl, IResourceReleaser
    {
        public Ep2000View()
        {
            InitializeComponent();
            DataContext = ViewModel.Ep2000ViewModel.Instance;
            Loaded += (s, e) => ViewModel.Ep2000ViewModel.Instance.ViewLoadedCommand.Execute();
        }

        #region Implementation of IResourceReleaser

        public void Stop()
        {
            ViewModel.Ep2000ViewModel.Instance.Dispose();
            ViewModel.Ep2000ViewModel.Instance.Device = null;
        }

        public void Begin()
        {
            ViewModel.Ep2000ViewModel.Instance.BeginTimer();
        }

        #endregion
    }
}
