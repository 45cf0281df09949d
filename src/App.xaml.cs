/*
 * Sets up the updater at launch. Localization is initialized first. Command-line options of the
 * form --key=value are then copied into static fields of CheckVersion. After that, the device type
 * and connection are assigned and the device path is read from an INI file beside the executable.
 * OnStartup takes a named mutex so that a second running copy shuts itself down.
 */
using System;
using System.Threading;
using System.Windows;

namespace FirmwareUpdate
{
    public partial class App : Application
    {
        public EventWaitHandle ProgramStarted { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Internationalization.Instance.Initialize();

                for (int i = 0; i < e.Args.Length; i++)
                {
                    // Every "--" is removed and the text is split on '=', so "--device=X" becomes
                    // ["device","X"]; an argument with no '=' gives a null value.
                    string[] array = e.Args[i].Replace("--", "").Split('=');
                    string key = array[0];
                    string value = array.Length > 1 ? array[1] : null;
                    switch (key)
                    {
                        case "device":
                            CheckVersion.device_type = value;
                            break;
                        case "device_path":
                            CheckVersion.device_path = value;
                            break;
                        case "extra":
                            CheckVersion.extra = value;
                            break;
                        default:
                            continue;
                    }
                }
                // These assignments run after the loop, so they replace any device or extra value
                // given on the command line.
                CheckVersion.device_type = "HG_Mtn";
                CheckVersion.extra = "wired";
                string path = AppDomain.CurrentDomain.BaseDirectory + "\\Files\\DeviceUpdate.ini";
                // Reads the device_path key from the INI section named by the device type, passing
                // "err" as the fallback.
                CheckVersion.device_path = INIHelper.Read(CheckVersion.device_type, "device_path", "err", path);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool ret;
            string soleMutexName = "Base 65 Performance - FW Updater";
            //禁止打开多个软件
            var mutex = new System.Threading.Mutex(true, soleMutexName, out ret);
            // A timeout of zero makes WaitOne return at once; if the mutex cannot be taken,
            // shutdown is requested.
            if (mutex.WaitOne(0, false) == false)
            {
                System.Windows.Application.Current.Shutdown();
            }
            base.OnStartup(e);
        }
    }
}
