/*
 * The window of the stored readings; it builds its DataShowViewModule, which loads them.
 */
using Rs485.ViewModules;

namespace Rs485.Views
{
    public partial class DataShowView
    {
        public DataShowView()
        {
            InitializeComponent();
            DataContext = new DataShowViewModule();
        }
    }
}
