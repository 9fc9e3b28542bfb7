namespace PH1100.Views
{
    /// <summary>
    ///     Interaction logic for ChargerSetting.xaml
    /// </summary>
    public partial class ChargerSetting
    {
        public ChargerSetting()
        {
            InitializeComponent();
        }
    }
}
