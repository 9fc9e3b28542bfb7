/*
 * Opens a window whose data grid binds to a new Ep3000DataViewModel, which loads every stored
 * reading when the window is built.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Ep3000.ViewModel;
using Ep3000.Services;

namespace Ep3000.View
{
    /// <summary>
    /// Ep3000DataView.xaml 的交互逻辑
    /// </summary>
    public partial class Ep3000DataView : Window
    {
        public Ep3000DataView()
        {
            InitializeComponent();

            DataContext = new Ep3000DataViewModel();
        }
    }
}
