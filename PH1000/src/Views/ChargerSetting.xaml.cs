/*
 * Charger setting dialog; Ph1000Vm sets a ChargerSettingModel as the DataContext.
 */
using System.Windows;

namespace PH1000.Views
{
    public partial class ChargerSetting : Window
    {
        public ChargerSetting()
        {
            InitializeComponent();
        }
    }
}
