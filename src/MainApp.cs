/*
 * Application entry point that starts the WPF App only when no other instance holds the named
 * system mutex.
 */
using System;
using System.Windows;
using System.Threading;

using System.Windows.Threading;
using System.Security.Cryptography;
using System.Windows.Documents;
using System.Windows.Media.Animation;


using System.Timers;

using System.Windows.Controls;




namespace FirmwareUpdate
{
    class MainApp
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the life of the process.
        /// </summary>
        private static Mutex mutex = null;

        [STAThread]
        public static void Main(string[] args)
        {
            // Prevent running a second process
            try
            {
            mutex = new Mutex(true, "WelriLix - FW Updater");
	            // A zero timeout makes the check return at once. If another process already holds
	            // the mutex, the check fails and Main returns without opening any window.
	            if (mutex.WaitOne(0, false))
	            {
	                App app = new App();
	                app.InitializeComponent();
	                app.Run();

	            }
            }
            catch (Exception )
            {

            }

        }
    }
}
