/*
 * Holds the Win32 creation-disposition values passed to CreateFile, such as OPEN_EXISTING for
 * opening an existing HID device path.
 */
using System;

namespace FirmwareUpdate
{
    static class CREATIONDISPOSITION
    {
        public const UInt32 CREATE_NEW = 1;
        public const UInt32 CREATE_ALWAYS = 2;
        public const UInt32 OPEN_EXISTING = 3;
        public const UInt32 OPEN_ALWAYS = 4;
        public const UInt32 TRUNCATE_EXISTING = 5;
    }
}
