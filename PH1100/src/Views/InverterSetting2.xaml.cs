namespace PH1100.Views
{
    /// <summary>
    ///     Interaction logic for InverterSetting2.xaml
    /// </summary>
    public partial class InverterSetting2
    {
        public InverterSetting2()
        {
            InitializeComponent();
        }
    }
}
