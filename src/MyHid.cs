using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace FirmwareUpdate
{
    /// <summary>
    /// The attributes a HID device reports: vendor, product and the firmware's version number.
    /// </summary>
    class MyHid
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct HIDD_ATTRIBUTES
        {
            public Int32 Size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        }

        public HIDD_ATTRIBUTES DeviceAttributes;

        [DllImport("hid.dll", SetLastError = true)]
        public static extern bool HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);
    }
}
