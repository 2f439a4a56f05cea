/*
 * Loads the configuration file, applies it, prints the serial-port settings built from it when
 * there are any, and then writes the configuration back to disk.
 */
using System;

namespace DZ_Calibration.Example
{
    class Program
    {
        static void Main()
        {
            Configuration.OnModuleMessage += (sender, e) => Console.WriteLine(string.Join("", e.Strings).TrimEnd().Replace('\r', '\n'));

            Configuration.Check_Config(Configuration.Load_config());
            // _serialPort can be null when the configuration had no port section.
            if (Configuration._serialPort != null)
            {
                Console.WriteLine(Configuration._serialPort.PortName + " " + Configuration._serialPort.BaudRate + " " +
                                  Configuration._serialPort.Parity + " " + Configuration._serialPort.StopBits);
            }
            Configuration.Save_config();
        }
    }
}
