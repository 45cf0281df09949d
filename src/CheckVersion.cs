/*
 * Runs an external update tool on a background thread and reports its outcome through events.
 * Fw_Update builds the executable path by formatting device_module with device_type, starts the
 * process that CreateProcessTasks creates, and returns as soon as the thread is launched. Its
 * return value therefore only says whether the thread started. The update result arrives later
 * through Update_Event, and ActionUpdate_Event fires once the tool is running.
 */
using System;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;


/// <summary>
/// 一个类只做一个功能，解藕。不允许不同功能相互依赖
/// </summary>
namespace FirmwareUpdate
{
    public class CheckVersion
    {
       #region 事件定义
	        /// <summary>
	        /// Invoked from the worker thread, so subscribers run off the UI thread.
	        /// </summary>
	        public delegate void UpdateEvent(bool update_flag);
	        public event UpdateEvent Update_Event;
	
	        /// <summary>
	        /// The argument is a duration in milliseconds; Fw_Update passes 2000.
	        /// </summary>
	        public delegate void ActionUpdateEvent(int ms);
	        public event ActionUpdateEvent ActionUpdate_Event;

        #endregion

        #region 成员变量定义
        private static bool no_check_version = false;
        public static int cur_select_index = 0;
        public static string device_type;
        public static string device_module;
        public static string post_update;
        public static string device_path;
        public static string extra;
        public static bool action = false;
        public static bool No_check_version { get => no_check_version; set => no_check_version = value; }
        #endregion
        #region 函数定义
        /// <summary>
        /// param is passed unchanged as the tool's command-line arguments. The method returns false
        /// only if creating or starting the thread throws, so a true result does not mean the
        /// update succeeded.
        /// </summary>
        public bool Fw_Update(string param)
        {
            try
            {
                Thread thrUpdate = new Thread(() =>
                {
                    Process process;
                    try
                    {
                        // device_module acts as a composite format string, so a {0} placeholder in
                        // it is replaced with device_type.
                        process = CreateProcessTasks(string.Format(device_module, device_type), param, true);
                        process.Start();
                    }
                    catch (System.Exception)
                    {
                        // A tool that can't be started counts as a failed update.
                        Update_Event(false);
                        return;
                    }
                    // The redirected output is drained so that a full pipe can't stall the tool.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    LogManager.LogOut("启动进程--");
                    // action is set and ActionUpdate_Event is raised only after a successful
                    // start, so a launch failure never signals activity.
                    action = true;
                    ActionUpdate_Event(2000);
                    process.WaitForExit();
                    LogManager.LogOut("process1.ExitCode =" + process.ExitCode);
	                    // Only exit code 1 counts as success; 0 or any other code reports failure.
	                    if (process.ExitCode == 1)
	                    {
	                        Update_Event(true);
	                    }
	                    else
	                    {
	                        Update_Event(false);
	                    }
                    process.Dispose();

                });
                thrUpdate.Start();


            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
        #region 辅助函数

        /// <summary>
        /// Stream redirection requires UseShellExecute to be false. The process is returned
        /// unstarted, so the caller must call Start before reading its streams.
        /// </summary>
        public Process CreateProcessTasks(string exe_path, string str_arguments, bool b_create_no_win = false)
        {
            var process = new Process()
            {
                EnableRaisingEvents = true,
                StartInfo =
                {
                    FileName = exe_path,
                    Arguments = str_arguments,
                    UseShellExecute = false,

                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,

                    CreateNoWindow = b_create_no_win
                }
            };


            return process;
        }



        #endregion
        #endregion
    }
}
