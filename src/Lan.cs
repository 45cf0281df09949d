using System;
using System.IO;

namespace FirmwareUpdate
{
    /// <summary>
    /// Values of the device's section of Files\DeviceUpdate.ini that the texts announce.
    /// </summary>
    public static class Lan
    {
        /// <summary>
        /// The seconds an update takes, shown by ProcessingView.
        /// </summary>
        public static string ID_LOADSECOND;

        public static void init()
        {
            ID_LOADSECOND = INIHelper.Read(CheckVersion.device_type, "load_second", "err", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", "DeviceUpdate.ini"));
        }
    }
}
