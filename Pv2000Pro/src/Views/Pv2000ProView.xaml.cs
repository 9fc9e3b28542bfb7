/*
 * The PV2000 Pro's main view. It builds its own Pv2000ProVm; Begin starts the view model's polling
 * timer and Stop stops it when the shell leaves the view.
 */
using System.Windows.Controls;
using Infrastructure.Interface;
using Pv2000Pro.ViewModules;

namespace Pv2000Pro.Views
{
    public partial class Pv2000ProView : UserControl, IResourceReleaser
    {
        public Pv2000ProView()
        {
            InitializeComponent();
            DataContext = new Pv2000ProVm();
        }

        public void Stop()
        {
            (DataContext as Pv2000ProVm)?.Timer.Stop();
        }

        public void Begin()
        {
            (DataContext as Pv2000ProVm)?.Timer.Start();
        }
    }
}
