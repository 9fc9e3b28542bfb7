/*
 * Inverter setting 2 dialog; Ph1000Vm sets an InverterSettingModel2 as the DataContext.
 */
using System.Windows;

namespace PH1000.Views
{
    public partial class InverterSetting2 : Window
    {
        public InverterSetting2()
        {
            InitializeComponent();
        }
    }
}
