/*
 * The parameter dialog; Pv2000ProVm sets a ParamSettingVm as its DataContext and shows it.
 */
using System.Windows;

namespace Pv2000Pro.Views
{
    public partial class ParamSettingView : Window
    {
        public ParamSettingView()
        {
            InitializeComponent();
        }
    }
}
