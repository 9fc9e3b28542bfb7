namespace PH1100.Views
{
    /// <summary>
    ///     Interaction logic for InverterSetting1.xaml
    /// </summary>
    public partial class InverterSetting1
    {
        public InverterSetting1()
        {
            InitializeComponent();
        }
    }
}
