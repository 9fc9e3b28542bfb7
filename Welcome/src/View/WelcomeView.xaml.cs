/*
 * Code-behind that builds the welcome page's XAML content and holds a helper turning HTML color
 * text into a WPF color.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Welcome.ViewModel;
using Infrastructure.Services;
using Infrastructure;
using PelvoTia;

namespace Welcome.View
{
	/// <summary>
	/// WelcomeView.xaml 的交互逻辑
	/// </summary>
	public partial class WelcomeView : UserControl
	{
		public WelcomeView()
		{
			this.InitializeComponent();
			Loaded += (s, e) => ((WelcomeViewModel)DataContext).ViewLoadedCommand.Execute();
		}
        /// <summary>
        /// Alpha is dropped, so "#FF8000" gives an opaque color with R 255, G 128 and B 0.
        /// </summary>
        private Color ConvertToColor(string htmlcolor)
        {
            System.Drawing.Color c = System.Drawing.ColorTranslator.FromHtml(htmlcolor);
            return System.Windows.Media.Color.FromRgb(c.R, c.G, c.B);
        }
	}
}
