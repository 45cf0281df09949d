using System;
using System.IO;
using System.Linq;
using System.Threading;
using FirmwareUpdate;
using Xunit;

namespace FirmwareUpdate.Tests
{
    public class UpdateTests
    {
        [Theory]
        [InlineData("stubs/{0}.sh", true, true)]
        [InlineData("stubs/{0}.sh", false, false)]
        // The tool's output must not fill the pipe and stall it.
        [InlineData("LoudTool.sh", true, true)]
        // A tool that can't be started reports failure and shows no progress dialog.
        [InlineData("missing/{0}.sh", true, false)]
        public void FwUpdateRunsTheToolAndReportsItsResult(string tool, bool deviceExists, bool expected)
        {
            string device = Path.GetTempFileName();
            if (!deviceExists)
            {
                File.Delete(device);
            }
            CheckVersion.device_type = "HG_Mtn";
            CheckVersion.device_path = device;
            CheckVersion.extra = "wired";
            CheckVersion.device_module = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool);
            bool? actionWhenShown = null;
            bool? result = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Subscribed as MainWindow.Window_Loaded does; Update_Event clears action as
            // Chk_Update_Event does.
            CheckVersion chk = new CheckVersion();
            chk.ActionUpdate_Event += ms => actionWhenShown = CheckVersion.action;
            chk.Update_Event += flag => { CheckVersion.action = false; result = flag; done.Set(); };
            string param = string.Format("/update device_path={0} extra={1} device={2}", CheckVersion.device_path, CheckVersion.extra, CheckVersion.device_type);

            Assert.True(chk.Fw_Update(param));
            Assert.True(done.Wait(20000));
            Assert.Equal(File.Exists(string.Format(CheckVersion.device_module, CheckVersion.device_type)) ? true : (bool?)null, actionWhenShown);
            Assert.Equal(expected, result);
            File.Delete(device);
        }

        [Fact]
        public void LogOutAppendsTheMessageWithItsTime()
        {
            string tag = Guid.NewGuid().ToString("N");
            LogManager.LogOut(tag);

            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FirmwareUpdate.log"));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} " + tag + "$", lines.Last());
        }
    }
}
