/*
 * Carries what one main worker run needs: the port to read, which the worker disposes after its
 * read, the read-in frame to send first (null when none waits) and the shared Ep2000Server.
 */
using Ep2000Pro.Services;
using System.IO.Ports;

namespace Ep2000Pro.Model
{
    /// <summary>
    /// 描述Ep2000MainWorker的参数
    /// </summary>
    public class Ep2000MainWorkerParam
    {
        public SerialPort Port { get; }
        public string Command { get; }
        public Ep2000Server Server { get; } = Ep2000Server.Instance;

        public Ep2000MainWorkerParam(SerialPort sp, string command)
        {
            Port = sp;
            Command = command;
        }
    }
}
