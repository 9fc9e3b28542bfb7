/*
 * The read-in dialog: a new Ep2000ReadinViewModel, which starts from the current reading, is its
 * data context; Read-in and Reset pass the window to close.
 */
using System.Windows;
using Ep2000Pro.ViewModel;

namespace Ep2000Pro.View
{
    /// <summary>
    /// Ep2000ReadinView.xaml 的交互逻辑
    /// </summary>
    public partial class Ep2000ReadinView : Window
    {
        public Ep2000ReadinView()
        {
            InitializeComponent();
            DataContext = new Ep2000ReadinViewModel();
        }
    }
}
