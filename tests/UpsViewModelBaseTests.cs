/*
 * Checks that a UpsViewModelBase begun and disposed twice has its port name cleared each time.
 */
using System.ComponentModel;
using Infrastructure.Base;
using Infrastructure.Models;
using Infrastructure.Services;
using Xunit;

namespace Tests
{
    public class UpsViewModelBaseTests
    {
        /// <summary>
        /// Every abstract member is left empty, so only the base class's timer, port and dispose
        /// handling run.
        /// </summary>
        private class Monitor : UpsViewModelBase
        {
            protected override void SenceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) { }
            protected override void SenceWorker_DoWork(object sender, DoWorkEventArgs e) { }
            protected override void MainWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) { }
            protected override void MainWorker_DoWork(object sender, DoWorkEventArgs e) { }
            protected override void ShowReadinView() { }
            protected override void ShowDataView() { }
            protected override void ShowDocument() { }
            protected override void RunMainWork() { }
        }

        [Fact]
        public void AViewModelBegunAgainIsStoppedAgain()
        {
            // Static default parameters are set first, so the view model is made with a known
            // AppParam.
            AppParamsServer.DefaultParam = new AppParam();
            var monitor = new Monitor();
            monitor.BeginTimer();
            monitor.PortName = "/dev/ttyUSB0";
            monitor.Dispose();
            // Dispose clears the port name to an empty string.
            Assert.Equal(string.Empty, monitor.PortName);

            // The shell leaves, enters and leaves the shared view model's view again.
            monitor.BeginTimer();
            // A second BeginTimer after Dispose must leave Dispose able to stop and clear again.
            monitor.PortName = "/dev/ttyUSB0";
            monitor.Dispose();
            Assert.Equal(string.Empty, monitor.PortName);
        }
    }
}
