/*
 * A UPS's serial and storage service: one reading from a port, a read-in frame sent to it, and the
 * stored readings.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace Infrastructure.Interface
{
    public interface IUpsServer
    {
        object GetDataFromProt(SerialPort sp);

        string ReadinCommand(string commandStr, SerialPort port);

        List<object> Retrieve();

        void ClearData();
    }
}
