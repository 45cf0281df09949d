/*
 * Drives a WPF firmware-update window that reads the current firmware versions from attached HID
 * devices and starts updates through a CheckVersion instance. GetVersion enumerates HID paths. It
 * reads one version from the device attributes and requests a second by writing a report, which a
 * background ReadData thread waits for. It also records the device path and the extra mode used to
 * build the /update command. CheckVersion events show a modal progress dialog and then switch to a
 * success or failure tab. Device-change messages trigger rescans unless an update is running, and
 * tab changes are forced back to CheckVersion.cur_select_index, so code must set that index before
 * SelectedIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32.SafeHandles;

namespace FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fills the localized UI texts and reads the new firmware versions and device module from
        /// Files\DeviceUpdate.ini, in the section named by CheckVersion.device_type, with "err"
        /// passed as the default argument. It then runs a first version scan before the window is
        /// shown.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Lan.init();
            strTitle = CheckVersion.device_type;
            strTitle = "Basecamp 65 Performance";
            string tmp = AppDomain.CurrentDomain.BaseDirectory + "\\Files\\DeviceUpdate.ini";
            tbl_NewFW_MCU1.Text = INIHelper.Read(CheckVersion.device_type, "new_fw_mcu1", "err", tmp);
            tbl_NewFW_MCU2.Text = INIHelper.Read(CheckVersion.device_type, "new_fw_mcu2", "err", tmp);
            tbl_title.Text = string.Format(Internationalization.FindString("Legion.Fw_tool.title"), strTitle);
            tbl_succ.Text = Internationalization.FindString("Legion.Fw_tool.successfully");
            succ_pair.Text = Internationalization.FindString("Legion.Fw_tool.Pair");
            succ_exit.Text = Internationalization.FindString("Legion.Fw_tool.Exit");
            tbl_fail.Text = Internationalization.FindString("Legion.Fw_tool.Fail");
            fail_retry.Text = Internationalization.FindString("Legion.Fw_tool.Retry");
            fail_exit.Text = Internationalization.FindString("Legion.Fw_tool.Exit");
            tbl_update.Text = Internationalization.FindString("Legion.Update.Button");
            tbl_remark.Text = "";
            tbl_succ_note.Text = "";
            btn_match.Visibility = Visibility.Hidden;
            CheckVersion.device_module = INIHelper.Read(CheckVersion.device_type, "device_module", "err", AppDomain.CurrentDomain.BaseDirectory + "\\Files\\DeviceUpdate.ini");
            string sMsg = Internationalization.FindString("Legion.Fw_tool.warning");
            tbl_second.Text = sMsg;
            // The scan can already set CheckVersion.device_path and extra before the CheckVersion
            // events are hooked up in Window_Loaded.
            GetCurrVersion();
        }

        /// <summary>
        /// Its DeviceAttributes buffer is filled by HidD_GetAttributes in GetVersion, and its Size
        /// must be set before each call.
        /// </summary>
        MyHid MyHid = new MyHid();
        /// <summary>
        /// Set by the update and retry buttons and cleared only by a failed result in
        /// Chk_Update_Event; while it is set, WndProc skips rescans on device-node changes.
        /// </summary>
        private bool isStartUpdate = false;
        // 检查更新
        CheckVersion chk = new CheckVersion();
        /// <summary>
        /// WndProc acts on WM_DEVICECHANGE only when wParam is DBT_DEVNODES_CHANGED.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x219;              // int = 537
        public const int DBT_DEVNODES_CHANGED = 0x0007;        // int = 7
        public const int DBT_DEVICEREMOVECOMPLETE = 0X8004;    // int = 32772
        public const int DBT_DEVICEARRIVAL = 0x8000;           // int = 32768
        
        #region Read

        /// <summary>
        /// Overlapped read handle shared by GetVersion, which opens it, and the ReadData thread,
        /// which reads through this field and closes it once a version reply arrives.
        /// </summary>
        Microsoft.Win32.SafeHandles.SafeFileHandle readHandle = null;
        /// <summary>
        /// Loop flag for ReadData; it is set when the thread starts and cleared by that thread on a
        /// reply, an exception or an invalid handle.
        /// </summary>
        private bool isWhileRead = false;

        #region
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        #endregion
        string strTitle = "";

        //检查Fw返回
        private void Chk_Update_Event(bool action_flag)
        {
            // Clearing CheckVersion.action lets the ProcessingView polling task close the progress
            // dialog, and the dialog's closing code then keeps the tab chosen below.
            CheckVersion.action = false;
            // The thread only posts the work back to the UI dispatcher, so every step below runs
            // on the UI thread after this handler has returned.
            Thread newThread = new Thread(delegate ()
            {
                Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    LogManager.LogOut("Chk_Update_Event  " + action_flag.ToString());
                    // A failed result selects tab 2 and clears isStartUpdate so device-change
                    // rescans resume; cur_select_index is set first because the SelectionChanged
                    // handler snaps the tab back to it.
                    if (!action_flag)
                    {
                        tbl_fail.Text = Internationalization.FindString("Legion.Fw_tool.Fail");
                        CheckVersion.cur_select_index = 2;
                        tabCtrl_main.SelectedIndex = 2;
                        LogManager.LogOut("SelectedIndex = 2");
                        isStartUpdate = false;
                        Thread.Sleep(1000);
                    }
                    else if (CheckVersion.extra == "wiredonly")
                    {
                        // After a success in "wiredonly" mode, a rescan lets GetVersion pick the
                        // next mode: "wirelessonly" if the vid_35ab interface is found, "wired" if
                        // neither device is found, and in those cases it starts another update
                        // through Btn_update_Click.
                        Thread.Sleep(1000);
                        GetCurrVersion();
                    }
                    else
                    {
                        CheckVersion.cur_select_index = 1;
                        tabCtrl_main.SelectedIndex = 1;
                        LogManager.LogOut("SelectedIndex = 1");
                        tbl_succ.Text = Internationalization.FindString("Legion.Fw_tool.successfully");
                    }
                    this.Show();
                })
                );
            });
            newThread.Start();
        }

        //启动升级写入
        private void Chk_ActionUpdate_Event(int ms)//升级导入动画
        {
            try
            {
                // The dialog is opened from a posted dispatcher callback so this event can return;
                // ShowDialog then pumps messages, which lets the work posted by Chk_Update_Event
                // run while the dialog is open.
                Thread newThread = new Thread(delegate ()
                {
                    Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        CheckVersion.cur_select_index = 0;
                        tabCtrl_main.SelectedIndex = 0;
                        LogManager.LogOut("new ProcessingView SelectedIndex = 0");
                        ProcessingView ProcessingView = new ProcessingView(ms);
                        ProcessingView.Owner = System.Windows.Application.Current.MainWindow;
                        SP_Update.Visibility = Visibility.Hidden;
                        ProcessingView.WindowStartupLocation = WindowStartupLocation.Manual;
                        ProcessingView.Left = this.Left + 5 + 10;
                        ProcessingView.Top = this.Top + 28;
                        ProcessingView.ShowDialog();
                        // If no result moved cur_select_index off 0 while the dialog was open, tab
                        // 2 (failure) is shown; a success sets the index to 1 first, and 1 is
                        // kept.
                        tabCtrl_main.SelectedIndex = CheckVersion.cur_select_index = CheckVersion.cur_select_index == 0 ? 2 : CheckVersion.cur_select_index;
                    })
                    );
                });
                newThread.Start();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Until this runs, the window does not receive CheckVersion's progress and result events.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                chk.ActionUpdate_Event += new CheckVersion.ActionUpdateEvent(Chk_ActionUpdate_Event); //升级时显示页面 ActionUpdate_Event
                chk.Update_Event += new CheckVersion.UpdateEvent(Chk_Update_Event);//固件升级完成后返回 Update_Event
                LogManager.LogOut("调用FW升级程序");
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void window_MouseMove(object sender, MouseEventArgs e)
        {
            // 按下鼠标左键移动窗口
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        /// <summary>
        /// Retries with the same command that Btn_update_Click builds, using the device path, extra
        /// mode and device type stored by the last scan, but it waits 1000 ms and leaves the quit
        /// button visible.
        /// </summary>
        private void Btn_retry_Click(object sender, RoutedEventArgs e)
        {
            isStartUpdate = true;
            // The new thread at once Invokes back onto the UI thread, so the Sleep and Fw_Update
            // run there and block the window meanwhile.
            Thread newThread = new Thread(delegate ()
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string param = string.Format("/update device_path={0} extra={1} device={2}", CheckVersion.device_path, CheckVersion.extra, CheckVersion.device_type);
                    if (CheckVersion.device_type != null && CheckVersion.device_path != null)
                    {
                        Thread.Sleep(1000);
                        this.Show();
                        chk.Fw_Update(param);
                    }
                    else
                    {
                        // A missing type or path is reported as a failed update, which shows the
                        // failure tab.
                        Chk_Update_Event(false);
                    }
                }));
            });
            newThread.Start();
        }
        private void Btn_quit_launch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {
            }
        }

        private void Btn_match_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Forces the tab back to CheckVersion.cur_select_index whenever it differs, so only code
        /// that sets that index first can change tabs. Setting it re-raises this event, which then
        /// matches and stops. -1 (no selection) is let through.
        /// </summary>
        private void TabCtrl_main_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != null)
            {
                LogManager.LogOut("切换 " + tabCtrl_main.SelectedIndex.ToString());
                if ((tabCtrl_main.SelectedIndex != CheckVersion.cur_select_index) &&
                    (tabCtrl_main.SelectedIndex != -1))
                {
                    tabCtrl_main.SelectedIndex = CheckVersion.cur_select_index;
                }
                try
                {
                    // Focus moves to btn_match at Render priority, after the pending tab change
                    // has been processed.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                    {
                        btn_match.Focus();
                    }));
                }
                catch (Exception)
                {
                }
            }
        }

        private void Tbl_succ_note_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void Btn_update_Click(object sender, RoutedEventArgs e)
        {
            // Blocks device-change rescans for the rest of the update; GetVersion also calls this
            // method with null arguments to chain the next update phase.
            isStartUpdate = true;
            Thread newThread = new Thread(delegate ()
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    btn_quit_launch1.Visibility = System.Windows.Visibility.Hidden;
                    // For example, path P, extra "wired" and type T give "/update device_path=P
                    // extra=wired device=T"; a null value formats as empty, so the check below
                    // still guards the call.
                    string param = string.Format("/update device_path={0} extra={1} device={2}", CheckVersion.device_path, CheckVersion.extra, CheckVersion.device_type);
                    if (CheckVersion.device_type != null && CheckVersion.device_path != null)
                    {
                        Thread.Sleep(50);
                        this.Show();

                        chk.Fw_Update(param);
                    }
                    else
                    {
                        Chk_Update_Event(false);
                    }
                }));
            });
            newThread.Start();
        }
        /// <summary>
        /// Clears both version texts before rescanning, so a device that does not answer leaves
        /// them empty.
        /// </summary>
        private void GetCurrVersion()
        {
            tbl_CurrFW_MCU1.Text = "";
            tbl_CurrFW_MCU2.Text = "";
            GetVersion(null);
        }
        /// <summary>
        /// Scans the HID path list twice. The first pass handles paths containing the vid_35ab
        /// interface string: it reads one version, requests the other and stores the path. The
        /// second pass looks for a vid_1a81 path, which overrides device_path and sets extra to
        /// "wiredonly". If no such path is found, a pending "wiredonly" mode falls back to "wired".
        /// </summary>
        private void GetVersion(object mobject)
        {
            List<string> myDeviceDetectedpara = new List<string>();
            Hid.GetHidDeviceList(ref myDeviceDetectedpara);
            string mydevicepath = "";
            for (int i = 0; i < myDeviceDetectedpara.Count; i++)//循环 获取全部设备
            {
                mydevicepath = myDeviceDetectedpara[i];
                if (mydevicepath.Contains("vid_35ab&pid_0003&mi_02")) //匹配Hid设备
                {
                    // The handle is stored in the shared field before the reader thread starts
                    // because ReadData reads through the field; the thread exits at once if the
                    // open failed.
                    readHandle = FileIO.CreateFile(mydevicepath, FileIO.GENERIC_READ, FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero, CREATIONDISPOSITION.OPEN_EXISTING, FileIO.FILE_FLAG_OVERLAPPED, 0);
                    Thread myReadThread = new Thread(new ParameterizedThreadStart(ReadData));
                    myReadThread.Start();
                    string tmp = "";
                    if (readHandle == null || readHandle.IsInvalid)
                    {
                    }
                    else
                    {
                        MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);
                        FirmwareUpdate.MyHid.HidD_GetAttributes(readHandle, ref MyHid.DeviceAttributes);
                        // VersionNumber becomes its last four hex digits, zero-padded: 0x0102
                        // gives "00000102", trimmed to "102", padded to "0000102" and cut to
                        // "0102", shown as "V0102"; 0 gives "V0000", and any digits above four are
                        // dropped.
                        string bcd = MyHid.DeviceAttributes.VersionNumber.ToString("x8").TrimStart('0');
                        bcd = "0000" + bcd;
                        bcd = bcd.Substring(bcd.Length - 4, 4);
                        tmp = "V" + bcd;
                        tbl_CurrFW_MCU1.Text = tmp;
                    }
                    // A second, synchronous read/write handle sends the version request whose
                    // reply the reader thread shows as the second MCU version; WriteData closes
                    // it.
                    SafeFileHandle writeHandle = FileIO.CreateFile(mydevicepath, FileIO.GENERIC_WRITE | FileIO.GENERIC_READ, FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero, CREATIONDISPOSITION.OPEN_EXISTING, 0, 0);
                    WriteData(writeHandle);

                    CheckVersion.device_path = mydevicepath;
                    // When this interface is found while extra is "wiredonly", the next phase is
                    // "wirelessonly" and an update starts right away.
                    if (CheckVersion.extra == "wiredonly")
                    {
                        CheckVersion.extra = "wirelessonly";
                        Btn_update_Click(null, null);
                    }
                }
            }

            // Runs after the first pass, so a path found here replaces a vid_35ab path stored
            // above, and the return skips the fallback below.
            for (int i = 0; i < myDeviceDetectedpara.Count; i++)//循环 获取全部设备
            {
                mydevicepath = myDeviceDetectedpara[i];
                if (mydevicepath.Contains("vid_1a81&pid_2070")) //匹配Hid设备
                {
                    CheckVersion.device_path = mydevicepath;
                    CheckVersion.extra = "wiredonly";
                    return;
                }
            }
            // Reached when no vid_1a81 path exists and no vid_35ab path changed a "wiredonly"
            // mode, so the update goes on in "wired" mode.
            if (CheckVersion.extra == "wiredonly")
            {
                CheckVersion.extra = "wired";
                Btn_update_Click(null, null);
                return;
            }
        }
        /// <summary>
        /// Sends a 256-byte output report asking for the MCU version. Byte 0 stays zero as the HID
        /// report ID, and the write blocks because the handle was opened without overlapped I/O.
        /// </summary>
        private void WriteData(SafeFileHandle writeHandle)
        {
            if (writeHandle != null && !writeHandle.IsInvalid)
            {
                Byte[] data = new Byte[256];
                data[1] = 0x19;//19 Version
                data[3] = 01;        //00 电池状态 01 Mcu Bcd 02 App Bcd
                int tmp = 0;

                FileIO.WriteFile(writeHandle, data, data.Length, ref tmp, IntPtr.Zero);
                writeHandle.Close();
            }
        }
        /// <summary>
        /// Runs on its own thread. It issues overlapped reads on readHandle and waits 200 ms each
        /// time until a report holding 0x19 arrives, then shows byte 4 of that report as the second
        /// MCU version.
        /// </summary>
        private void ReadData(object mobject)
        {
            NativeOverlapped ReadOverlapped = new NativeOverlapped();
            IntPtr eventObject_Read = IntPtr.Zero;
            IntPtr pBuffer_Read = IntPtr.Zero;
            IntPtr ptrReadOverlapped_Read = IntPtr.Zero;
            int ret_ReadOverlapped_Read = 0;
            int eventWaitResult_Read = 0;
            Byte[] tmp = new Byte[256];
            isWhileRead = true;
            // Auto-reset, initially unsignaled event that the overlapped read signals when it
            // completes.
            eventObject_Read = FileIO.CreateEvent(IntPtr.Zero, false, false, "");
            ReadOverlapped.OffsetLow = 0;
            ReadOverlapped.OffsetHigh = 0;
            ReadOverlapped.EventHandle = eventObject_Read;
            pBuffer_Read = Marshal.AllocHGlobal(tmp.Length);
            // The OVERLAPPED structure and the buffer live in unmanaged memory so their addresses
            // stay fixed while a read is pending; both are freed after the loop.
            ptrReadOverlapped_Read = Marshal.AllocHGlobal(Marshal.SizeOf(ReadOverlapped));
            Marshal.StructureToPtr(ReadOverlapped, ptrReadOverlapped_Read, false);
            // Ends after a matching reply, an exception or a handle that didn't open. Each timeout
            // cancels the read, and the next pass issues a new one.
            while (isWhileRead)
            {
                try
                {
                    if ((readHandle != null && !readHandle.IsInvalid))
                    {
                        FileIO.ReadFile(readHandle, pBuffer_Read, tmp.Length, ref ret_ReadOverlapped_Read, ptrReadOverlapped_Read);
                        eventWaitResult_Read = FileIO.WaitForSingleObject(eventObject_Read, 200);
                        switch (eventWaitResult_Read)
                        {
                            case FileIO.WAIT_OBJECT_0://0x00000000
                                tmp = new Byte[256];
                                // bWait is false because the event has already signaled
                                // completion; the byte count decides how much of the unmanaged
                                // buffer is copied into a fresh zeroed array.
                                FileIO.GetOverlappedResult(readHandle, ptrReadOverlapped_Read, ref ret_ReadOverlapped_Read, false);
                                Marshal.Copy(pBuffer_Read, tmp, 0, ret_ReadOverlapped_Read);

                                Monitor.Enter(this);
                                // Reports that hold no 0x19 byte are dropped, and the loop
                                // reads again.
                                if (tmp.Contains((byte)0x19))
                                {
                                    string tmpstr = ByteArrayToHexString(tmp);
                                    // Each byte takes two hex characters, so offset 8 is byte 4:
                                    // 0x21 gives "21", padded to "0021" and shown as "V0021".
                                    string str_val = tmpstr.Substring(8, 2);//MCU Fw
                                    str_val = "0000" + str_val;
                                    str_val = str_val.Substring(str_val.Length - 4, 4);
                                    str_val = "V" + str_val;
                                    // Invoke blocks this thread until the UI thread has set the
                                    // text.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        tbl_CurrFW_MCU2.Text = str_val;
                                    }));
                                    readHandle.Close();
                                    isWhileRead = false;
                                }
                                Monitor.Exit(this);
                                break;
                            case FileIO.WAIT_TIMEOUT://0x00000102
                                if (readHandle.IsClosed)
                                {
                                }
                                else
                                {
                                    FileIO.CancelIo(readHandle);
                                }
                                break;
                            // Any other wait result also cancels the pending read, and the loop
                            // tries again.
                            default:
                                if (!readHandle.IsClosed)
                                {
                                    FileIO.CancelIo(readHandle);
                                }
                                break;
                        }
                    }
                    else
                    {
                        isWhileRead = false;
                    }
                }
                catch (Exception)
                {
                    isWhileRead = false;
                }
            }

            FileIO.CloseHandle(eventObject_Read);
            Marshal.FreeHGlobal(pBuffer_Read);
            Marshal.FreeHGlobal(ptrReadOverlapped_Read);
        }

        /// <summary>
        /// Writes two hex digits per byte, in upper case: {0x0A, 0xFF} gives "0AFF"; the capacity
        /// is only a starting size.
        /// </summary>
        private String ByteArrayToHexString(Byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            return sb.ToString().ToUpper();
        }
        #endregion

        /// <summary>
        /// The hook can only be added once the window's HWND exists, which is why this runs here
        /// and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Rescans after any device-node change while no update is running, with a 100 ms pause
        /// first. handled stays false and zero is returned, so messages still get default
        /// processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {//WM_DEVICECHANGE/  int = 537
            if (msg == WM_DEVICECHANGE)
            {
                switch (wParam.ToInt32())
                {
                    case DBT_DEVNODES_CHANGED:
                        {
                            if (!isStartUpdate)
                            {
                                Thread.Sleep(100);
                                GetCurrVersion();
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            // Message 1155 closes the window and then kills the process, which also ends any
            // foreground reader thread still looping.
            if (msg == 1155)
            {
                this.Close();
                Process.GetCurrentProcess().Kill();
            }

            return IntPtr.Zero;
        }
    }

}
