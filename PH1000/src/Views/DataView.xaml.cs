/*
 * The history window; its DataVm loads the stored readings when the window is built.
 */
using System.Windows;
using PH1000.ViewModules;

namespace PH1000.Views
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
