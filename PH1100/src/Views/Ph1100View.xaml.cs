/*
 * Hosts the PH1100 view and builds its own Ph1100ViewModule as the DataContext. Begin starts that
 * view model's polling timer and Stop stops it.
 */
using Infrastructure.Interface;
using PH1100.ViewModules;

namespace PH1100.Views
{
    /// <summary>
    ///     Interaction logic for Ph1100View.xaml
    /// </summary>
    public partial class Ph1100View : IResourceReleaser
    {
        public Ph1100View()
        {
            InitializeComponent();
            DataContext = new Ph1100ViewModule();
            Loaded += (s, e) => ((Ph1100ViewModule)DataContext).ViewLoadCommand.Execute(null);
        }

        public void Stop()
        {
            ((Ph1100ViewModule)DataContext)._mainTimer.Stop();
        }

        public void Begin()
        {
            ((Ph1100ViewModule)DataContext)._mainTimer.Start();
        }
    }
}
