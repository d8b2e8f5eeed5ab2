using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace HardwareLibrary
{
    /// <summary>The serial (COM) ports of this computer, for the device settings panels.</summary>
    public static class BRITETECSerialPort
    {
        /// <summary>Port names in order, e.g. COM1, COM2, COM10.</summary>
        public static List<string> GetPorts() =>
            SerialPort.GetPortNames().Distinct().OrderBy(p => p.Length).ThenBy(p => p).ToList();

        public static IEnumerable<string> GetSerialPorts() => GetPorts();
    }
}
