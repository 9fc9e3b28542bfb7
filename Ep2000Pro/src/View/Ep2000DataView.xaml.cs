/*
 * The history window: its grid binds to a new Ep2000DataViewModel, which loads every stored
 * reading when the window is built.
 */
using System.Windows;
using Ep2000Pro.ViewModel;

namespace Ep2000Pro.View
{
    /// <summary>
    /// Ep2000DataView.xaml 的交互逻辑
    /// </summary>
    public partial class Ep2000DataView : Window
    {
        public Ep2000DataView()
        {
            InitializeComponent();
            DataContext = new Ep2000DataViewModel();
        }
    }
}
