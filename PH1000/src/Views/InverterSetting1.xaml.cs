/*
 * Inverter setting 1 dialog; Ph1000Vm sets an InverterSettingModel1 as the DataContext.
 */
using System.Windows;

namespace PH1000.Views
{
    public partial class InverterSetting1 : Window
    {
        public InverterSetting1()
        {
            InitializeComponent();
        }
    }
}
