/*
 * The charger dialog's window; its DataContext is set by the view that opens it.
 */
namespace Rs485.Views
{
    public partial class ChargerControl
    {
        public ChargerControl()
        {
            InitializeComponent();
        }
    }
}
