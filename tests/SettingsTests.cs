using System;
using System.Globalization;
using System.IO;
using System.Threading;
using FirmwareUpdate;
using Xunit;

// The program's settings live in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirmwareUpdate.Tests
{
    public class SettingsTests
    {
        private static readonly string DeviceIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", "DeviceUpdate.ini");

        [Fact]
        public void MainWindowReadsOfferedVersionsAndModuleFromDeviceSection()
        {
            CheckVersion.device_type = "HG_Mtn";
            Assert.Equal("V0102", INIHelper.Read(CheckVersion.device_type, "new_fw_mcu1", "err", DeviceIni));
            Assert.Equal("V0023", INIHelper.Read(CheckVersion.device_type, "new_fw_mcu2", "err", DeviceIni));
            Assert.Equal("tools\\HG_Mtn.exe", string.Format(INIHelper.Read(CheckVersion.device_type, "device_module", "err", DeviceIni), CheckVersion.device_type));
        }

        [Fact]
        public void ReadGivesDefaultForMissingFileSectionOrKey()
        {
            Assert.Equal("err", INIHelper.Read("HG_Mtn", "new_fw_mcu1", "err", DeviceIni + ".missing"));
            Assert.Equal("err", INIHelper.Read("No_Such_Device", "new_fw_mcu1", "err", DeviceIni));
            Assert.Equal("err", INIHelper.Read("HG_Mtn", "no_such_key", "err", DeviceIni));
        }

        [Theory]
        [InlineData("en-US", "Basecamp 65 Performance Firmware Update", "Update")]
        [InlineData("zh-CN", "Basecamp 65 Performance 固件升级", "升级")]
        [InlineData("fr-FR", "Basecamp 65 Performance Firmware Update", "Update")]
        public void InitializeChoosesUiCultureOrFallsBackToEnglish(string culture, string title, string button)
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                Internationalization.Instance.Initialize();
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
            Assert.Equal(title, string.Format(Internationalization.FindString("Legion.Fw_tool.title"), "Basecamp 65 Performance"));
            Assert.Equal(button, Internationalization.FindString("Legion.Update.Button"));
        }

        [Fact]
        public void EnglishHoldsEveryStringTheWindowsAskFor()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Internationalization.Instance.Initialize();
            string[] keys = { "Legion.Fw_tool.title", "Legion.Fw_tool.successfully", "Legion.Fw_tool.Pair", "Legion.Fw_tool.Exit", "Legion.Fw_tool.Fail", "Legion.Fw_tool.Retry", "Legion.Update.Button", "Legion.Fw_tool.warning", "Legion.Fw_tool.sec" };
            foreach (string key in keys)
            {
                Assert.NotEqual(key, Internationalization.FindString(key));
            }
        }

        [Fact]
        public void ProcessingViewAnnouncesTheDevicesSeconds()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Internationalization.Instance.Initialize();
            CheckVersion.device_type = "HG_Mtn";
            Lan.init();
            Assert.Equal("Updating the firmware, this takes about 60 seconds.", string.Format(Internationalization.FindString("Legion.Fw_tool.sec"), Lan.ID_LOADSECOND));
        }
    }
}
