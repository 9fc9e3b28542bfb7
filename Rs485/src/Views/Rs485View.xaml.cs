/*
 * Hosts the bus view and builds its own Rs485ViewModule as the DataContext. Stop and Begin let the
 * host pause and resume that view model's MainTimer, and Stop also disposes its Worker and Scan.
 */
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Interface;
using Rs485.ViewModules;

namespace Rs485.Views
{
    /// <summary>
    ///     Interaction logic for Rs485View.xaml
    /// </summary>
    public partial class Rs485View :IResourceReleaser
    {
        public Rs485View()
        {
            InitializeComponent();
            DataContext = new Rs485ViewModule();
        }

        /// <summary>
        /// Does nothing if the DataContext is not a Rs485ViewModule; the timer is stopped only when
        /// it is running.
        /// </summary>
        public void Stop()
        {
            
            var cv=DataContext as Rs485ViewModule;

            if (cv!=null&&cv.MainTimer.IsEnabled)
            {
                cv.MainTimer.Stop();
            }
            if (cv != null) cv.Worker.Dispose();
            if (cv != null) cv.Scan.Dispose();
        }

        public void Begin()
        {
            var cv = DataContext as Rs485ViewModule;
            // Starting only when not enabled avoids restarting a running timer.
            if (cv != null && !cv.MainTimer.IsEnabled)
            {
                cv.MainTimer.Start();
            }
        }
        /// <summary>
        /// Opens the dialog the checked radio button names for the machine chosen in Box.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var machine = Box.SelectedItem as Model.Rs485ModelForParal;
            if (machine == null)
                return;
            if (charger.IsChecked == true)
            {
                new ChargerControl { DataContext = new ChargerControlViewModel(machine), Owner = Window.GetWindow(this) }.ShowDialog();
            }
            else if (inverter.IsChecked == true)
            {
                new InverterControl { DataContext = new InverterControlViewModel(machine), Owner = Window.GetWindow(this) }.ShowDialog();
            }
        }
    }
}
