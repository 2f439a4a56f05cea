/*
 * Tests the static Configuration class against real files. Each test runs in its own new temporary
 * working directory, so DZ_Calibration.json is read and written there. The constructor clears the
 * static loader and _serialPort and collects OnModuleMessage text into a list. Dispose undoes all
 * three steps.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Xunit;

namespace DZ_Calibration.Tests
{
    public class ConfigurationTests : IDisposable
    {
        private readonly string oldDirectory = Directory.GetCurrentDirectory();
        private readonly List<string> messages = new List<string>();

        public ConfigurationTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            // Static fields outlive a test instance, so they are reset here to stop one test's
            // port or settings from reaching the next.
            Configuration.loader = null;
            Configuration._serialPort = null;
            // OnModuleMessage is a static event, so Dispose removes this handler. Otherwise
            // finished test instances would keep collecting messages.
            Configuration.OnModuleMessage += Collect;
        }

        public void Dispose()
        {
            Configuration.OnModuleMessage -= Collect;
            string dir = Directory.GetCurrentDirectory();
            // Switching back out of the temporary directory lets it be deleted recursively.
            Directory.SetCurrentDirectory(oldDirectory);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The parts of each message are joined into one string, so assertions can match whole
        /// messages in order.
        /// </summary>
        private void Collect(object sender, StringEventArgs e) => messages.Add(string.Join("", e.Strings));

        private static LoaderSettings Saved() =>
            JsonConvert.DeserializeObject<LoaderSettings>(File.ReadAllText("DZ_Calibration.json"));

        /// <summary>
        /// Every section gets values that differ from the defaults expected in the save test, so
        /// copied values can't be mistaken for filled-in defaults.
        /// </summary>
        private static LoaderSettings Full() => new LoaderSettings
        {
            Com_IP_Settings = new Com_IP_Settings { PortNameCOM = "COM7", BaudRate = 19200, Parity = Parity.Even, StopBits = StopBits.Two },
            CO_Settings = new CO_Settings { Concentration = 50 },
            CH4_Settings = new CH4_Settings { Concentration = 1.5 },
            App_Settings = new App_Settings { Mode = 1 }
        };

        [Fact]
        public void Save_config_keeps_present_section_and_fills_defaults()
        {
            // Only the CH4 section is set. The other three sections must come out with their
            // default values.
            Configuration.loader = new LoaderSettings { CH4_Settings = new CH4_Settings { Concentration = 3 } };

            Configuration.Save_config();

            var s = Saved();
            Assert.Equal(3d, s.CH4_Settings.Concentration);
            Assert.Equal(("COM2", 9600, Parity.None, StopBits.One),
                (s.Com_IP_Settings.PortNameCOM, s.Com_IP_Settings.BaudRate, s.Com_IP_Settings.Parity, s.Com_IP_Settings.StopBits));
            Assert.Equal((100d, 20d, 85d, 15d),
                (s.CO_Settings.Concentration, s.CO_Settings.SP1_Value, s.CO_Settings.SP2_Value, s.CO_Settings.RP1_Value));
            Assert.Equal((0, 0), (s.App_Settings.Mode, s.App_Settings.Calculation));
        }

        [Fact]
        public void Load_config_reads_file()
        {
            // Parity 2 and StopBits 2 are numeric enum values, which Json.NET reads as Parity.Even
            // and StopBits.Two. Sections absent from the JSON stay null.
            File.WriteAllText("DZ_Calibration.json",
                "{\"Com_IP_Settings\":{\"PortNameCOM\":\"COM5\",\"BaudRate\":115200,\"Parity\":2,\"StopBits\":2}}");

            var s = Configuration.Load_config();

            Assert.Equal(("COM5", 115200, Parity.Even, StopBits.Two),
                (s.Com_IP_Settings.PortNameCOM, s.Com_IP_Settings.BaudRate, s.Com_IP_Settings.Parity, s.Com_IP_Settings.StopBits));
            Assert.Null(s.CH4_Settings);
        }

        [Fact]
        public void Load_config_without_file_reports_and_returns_null()
        {
            // The fresh directory has no file, so loading must fail softly with exactly one error
            // message.
            Assert.Null(Configuration.Load_config());
            Assert.StartsWith("Ошибка! Загрузка файла конфигурации", Assert.Single(messages));
        }

        [Fact]
        public void Check_Config_builds_port_and_hands_sections_on()
        {
            var config = Full();

            Configuration.Check_Config(config);

            var port = Configuration._serialPort;
            // DataBits is not in the settings, yet the port is expected to have 8.
            Assert.Equal(("COM7", 19200, 8, Parity.Even, StopBits.Two),
                (port.PortName, port.BaudRate, port.DataBits, port.Parity, port.StopBits));
            // The sections are expected to be passed on by reference, not copied.
            Assert.Same(config.CO_Settings, Configuration._CO_Settings);
            Assert.Same(config.CH4_Settings, Configuration._CH4_Settings);
            Assert.Same(config.App_Settings, Configuration._App_Settings);
            Assert.Empty(messages);
        }

        [Fact]
        public void Check_Config_warns_of_each_missing_section()
        {
            // A port is set beforehand to show that a missing port section clears it to null
            // rather than leaving the old one.
            Configuration._serialPort = new SerialPort();

            Configuration.Check_Config(new LoaderSettings());

            Assert.Null(Configuration._serialPort);
            // The warnings come in the order COM, CO, CH4. A missing App_Settings section draws no
            // warning.
            Assert.Collection(messages,
                m => Assert.StartsWith("Предупреждение! Нет настроек COM-порта.", m),
                m => Assert.StartsWith("Предупреждение! Нет настроек CO.", m),
                m => Assert.StartsWith("Предупреждение! Нет настроек CH4.", m));
        }

        [Fact]
        public void Check_Config_reports_empty_configuration()
        {
            Configuration.Check_Config(null);

            // A null configuration gives only this one error, ending in CRLF, and no section
            // warnings.
            Assert.Equal("Ошибка! Пустая конфигурация.\r\n", Assert.Single(messages));
        }

        [Fact]
        public void Check_Config_reports_refused_port_setting()
        {
            var config = Full();
            // SerialPort refuses a baud rate of zero. The test expects a single reported message
            // naming BaudRate instead of an exception.
            config.Com_IP_Settings.BaudRate = 0;

            Configuration.Check_Config(config);

            Assert.Contains("BaudRate", Assert.Single(messages));
        }
    }
}
