/*
 * Carries what one main worker run needs: the port to read, the battery type and voltage class
 * passed to AnalyzeMode, and the shared Ep3000Server. It either builds a 2400-baud port with
 * 1-second timeouts from a port name or takes a ready port, which the worker disposes after its
 * read.
 */
using Ep3000.Services;
using System.IO.Ports;

namespace Ep3000.Model
{
    /// <summary>
    /// 描述EP3000MainWorker的参数
    /// </summary>
    public class Ep3000MainWorkerParam
    {
        public SerialPort Port { get; private set; }
        public string BatType { get; }
        public int VoltType { get; }
        public Ep3000Server Server { get; } = Ep3000Server.Instance;
        public Ep3000MainWorkerParam(string portName, string batType, int voltType)
        {
            Port = new SerialPort {PortName = portName, BaudRate = 2400, ReadTimeout = 1000, WriteTimeout = 1000, RtsEnable = true};
            BatType = batType;
            VoltType = voltType;
        }

        public Ep3000MainWorkerParam(SerialPort sp, string batType, int voltTyle)
        {
            Port = sp;
            BatType = batType;
            VoltType = voltTyle;
        }
    }
}
