/*
 * Reads and writes the JSON settings file DZ_Calibration.json in the working directory with
 * Newtonsoft.Json. The file holds serial-port parameters, CO and CH4 calibration values and two
 * integer application values. Load_config deserializes the file into the static loader field.
 * Check_Config copies the sections of a given settings object into static fields, builds a
 * SerialPort from the port section and reports missing sections through OnModuleMessage.
 * Save_config fills any null section of loader with fixed defaults and rewrites the file.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Ports;

namespace DZ_Calibration
{
    /// <summary>
    /// Root object mapped to the file; its property names are the JSON keys, so renaming a property
    /// changes which key is read and written.
    /// </summary>
    public class LoaderSettings
    {
        public Com_IP_Settings Com_IP_Settings { get; set; }
        public CO_Settings CO_Settings { get; set; }
        public CH4_Settings CH4_Settings { get; set; }
        public App_Settings App_Settings { get; set; }
    }

    /// <summary>
    /// Хранит настройки связи
    /// </summary>
    public class Com_IP_Settings
    {
        public string PortNameCOM { get; set; }
        public Int32 BaudRate { get; set; }
        /// <summary>
        /// Parity and StopBits are written as enum integers by default, e.g. Parity.None as 0 and
        /// StopBits.One as 1.
        /// </summary>
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
    }

    public class CO_Settings
    {
        public Double Concentration { get; set; }
        public double SP1_Value { get; set; }
        public double SP2_Value { get; set; }
        public double RP1_Value { get; set; }
    }
    public class CH4_Settings
    {
        public Double Concentration { get; set; }
        public double SP0_Value { get; set; }
        public double RP0_Value { get; set; }
    }
    public class App_Settings
    {
        public Int32 Mode { get; set; }
        public Int32 Calculation { get; set; }
    }
    public static class Configuration
    {
        /// <summary>
        /// Save_config serializes this object, so only values reachable from it are persisted.
        /// </summary>
        public static LoaderSettings loader;
        /// <summary>
        /// Stays null when the settings have no port section; it is configured here but never
        /// opened.
        /// </summary>
        public static SerialPort _serialPort;
        public static CO_Settings _CO_Settings;
        public static CH4_Settings _CH4_Settings;
        public static App_Settings _App_Settings;
        public delegate void ModuleMessageEventHandler(object sender, StringEventArgs e);
        /// <summary>
        /// ModuleMessage wraps each text in a one-element string array with a null sender; with no
        /// subscriber the text is dropped.
        /// </summary>
        public static event ModuleMessageEventHandler OnModuleMessage;
        private static void ModuleMessage(string textToDisplay)
        {
            if (OnModuleMessage != null)
                OnModuleMessage(null, new StringEventArgs(new string[] { textToDisplay }));
        }
        private static void PrintLine_Log(string text)
        {
            ModuleMessage(text + "\r\n");
        }
        private static void Print_Log(string text)
        {
            ModuleMessage(text);
        }

        /// <summary>
        /// Sections are copied even when null, so the underscore fields can be null afterwards. If
        /// a SerialPort setter throws on an invalid port name or baud rate, the catch only logs the
        /// message. In that case _serialPort keeps a partly configured port and the CO and CH4
        /// warnings are skipped.
        /// </summary>
        public static void Check_Config(LoaderSettings config)
        {
            try
            {
                if (config != null)
                {
                    _CO_Settings = config.CO_Settings;
                    _CH4_Settings = config.CH4_Settings;
                    _App_Settings = config.App_Settings;
                    if (config.Com_IP_Settings == null)
                    {
                        _serialPort = null;
                        PrintLine_Log("Предупреждение! Нет настроек COM-порта.\r"+
                            "Будут применены настройки по умолчанию.\r" +
                            "Для изменения настроек войдите в раздел настройки");
                    }
                    else
                    {
                        _serialPort = new SerialPort();
                        _serialPort.PortName = config.Com_IP_Settings.PortNameCOM;
                        _serialPort.BaudRate = config.Com_IP_Settings.BaudRate;
                        // Data bits are fixed at 8 and are not stored in the file.
                        _serialPort.DataBits = 8;
                        _serialPort.Parity = config.Com_IP_Settings.Parity;
                        _serialPort.StopBits = config.Com_IP_Settings.StopBits;
                    }

                    if (config.CO_Settings == null)
                    {
                        PrintLine_Log("Предупреждение! Нет настроек CO.\r" +
                                       "Будут применены настройки по умолчанию.\r" +
                                       "Для изменения настроек войдите в раздел настройки");
                    }
                    if (config.CH4_Settings == null)
                    {
                        PrintLine_Log("Предупреждение! Нет настроек CH4.\r" +
                                       "Будут применены настройки по умолчанию.\r" +
                                       "Для изменения настроек войдите в раздел настройки");
                    }
                    
                }
                else
                {
                    PrintLine_Log("Ошибка! Пустая конфигурация.");
                }
            }
            catch (Exception ex)
            {
                PrintLine_Log(ex.Message);
            }
        }

        /// <summary>
        /// Загрузка файла конфигурации
        /// </summary>
        public static LoaderSettings Load_config()
        {
            try
            {
                // FileMode.Open throws when the file is missing; the catch logs it, returns null
                // and leaves loader with its previous value.
                StreamReader sr = new StreamReader(new FileStream("DZ_Calibration.json", FileMode.Open, FileAccess.Read));
                string loader_str = sr.ReadToEnd();
                sr.Close();
                // Keys absent from the JSON leave the matching properties null or zero, which
                // Check_Config then reports.
                loader = JsonConvert.DeserializeObject<LoaderSettings>(loader_str);
                return loader;
            }
            catch (Exception ex)
            {
                PrintLine_Log("Ошибка! Загрузка файла конфигурации\r" + ex.Message);
                return null;
            }
        }
        public static void Save_config()
        {
            // Defaults are applied only to null sections, so values loaded from the file are kept.
            // For example, a missing CH4 section gets concentration 2, RP0 0.75 and SP0 1.
            if (loader == null)
            {
                loader = new LoaderSettings();
            }

            if (loader.Com_IP_Settings == null)
            {
                loader.Com_IP_Settings = new Com_IP_Settings();
                loader.Com_IP_Settings.PortNameCOM = "COM2";
                loader.Com_IP_Settings.BaudRate = 9600;
                loader.Com_IP_Settings.Parity = Parity.None;
                loader.Com_IP_Settings.StopBits = StopBits.One;
            }
            if (loader.CO_Settings == null)
            {
                loader.CO_Settings = new CO_Settings();
                loader.CO_Settings.Concentration = 100;
                loader.CO_Settings.RP1_Value = 15;
                loader.CO_Settings.SP1_Value = 20;
                loader.CO_Settings.SP2_Value = 85;
            }
            if (loader.CH4_Settings == null)
            {
                loader.CH4_Settings = new CH4_Settings();
                loader.CH4_Settings.Concentration = 2;
                loader.CH4_Settings.RP0_Value = 0.75;
                loader.CH4_Settings.SP0_Value = 1;
            }
            if(loader.App_Settings == null)
            {
                loader.App_Settings = new App_Settings();
                loader.App_Settings.Calculation = 0;
                loader.App_Settings.Mode = 0;
            }

            string loader_str = JsonConvert.SerializeObject(loader, Formatting.Indented);
            // FileMode.Create truncates any existing file. Write errors are not caught here and
            // reach the caller.
            StreamWriter sw = new StreamWriter(new FileStream("DZ_Calibration.json", FileMode.Create, FileAccess.Write));
            sw.Write(loader_str);
            sw.Close();
        }
    }
}
