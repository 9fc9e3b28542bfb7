/*
 * Gives OldEp3000View empty Stop and Begin members, so it meets the resource-release contract
 * while holding no port, timer or data context.
 */
using Infrastructure.Interface;
using Infrastructure.Properties;
using Ep3000.Services;
using System.Windows.Controls;
using Infrastructure.Models;
using System.IO.Ports;
using System.Timers;
using System.Windows;
using SerialPort = System.IO.Ports.SerialPort;

namespace Ep3000.View
{
    /// <summary>
    /// OldEp3000View.xaml 的交互逻辑
    /// </summary>
    public partial class OldEp3000View : UserControl, IResourceReleaser
    {
        #region Implementation of IResourceReleaser

        public void Stop()
        {
        }

        #endregion

        #region Implementation of IProtRefreshable

        public void Begin()
        {
        }

        #endregion

    }
}
