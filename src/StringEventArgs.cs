using System;

namespace DZ_Calibration
{
    /// <summary>
    /// Передаёт подписчикам OnModuleMessage строки сообщения
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        public string[] Strings { get; }

        public StringEventArgs(string[] strings)
        {
            // Kept as passed, so subscribers get the caller's array, not a copy.
            Strings = strings;
        }
    }
}
