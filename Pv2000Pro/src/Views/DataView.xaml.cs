/*
 * The saved-readings window; its grid binds to a new DataVm, which loads the stored readings.
 */
using System.Windows;
using Pv2000Pro.ViewModules;

namespace Pv2000Pro.Views
{
    public partial class DataView : Window
    {
        public DataView()
        {
            InitializeComponent();
            DataContext = new DataVm();
        }
    }
}
