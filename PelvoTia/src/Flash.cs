/*
 * The small light that CurAnimation moves along a flow path of the diagram.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelvoTia
{
    public class Flash : Border
    {
        public Flash()
        {
            Background = Brushes.Yellow;
            CornerRadius = new CornerRadius(2);
        }
    }
}
