/*
 * The inverter dialog's window; its DataContext is set by the view that opens it.
 */
namespace Rs485.Views
{
    public partial class InverterControl
    {
        public InverterControl()
        {
            InitializeComponent();
        }
    }
}
