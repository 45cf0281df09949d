/*
 * Shows the modal progress dialog with localized texts and closes it from a background task. The
 * task checks CheckVersion.action each second and stops when it turns false or after 1800 checks.
 * It then sets DialogResult to false on the UI thread unless a result was already set.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for ProcessingView.xaml
    /// </summary>
    public partial class ProcessingView : Window
    {

        public ProcessingView(int delay = 500)
        {
            InitializeComponent();
            tbl_frist.Text = string.Format(Internationalization.FindString("Legion.Fw_tool.sec"), Lan.ID_LOADSECOND);
            string sMsg = Internationalization.FindString("Legion.Fw_tool.warning");
            tbl_second.FontSize = 14;
            tbl_second.Text = sMsg;
            LogManager.LogOut("ProcessingView() 初始化");
            int counts = 0;
            Task.Run(() =>
            {
                // counts is compared before it is incremented, so at most 1800 one-second sleeps
                // run, about 30 minutes; if action is already false, the dialog closes at once.
                while (CheckVersion.action && counts++ < 1800)
                {
                    Thread.Sleep(1000);
                }
                this.Dispatcher.Invoke(() =>
                {
                    if (!this.DialogResult.HasValue)
                    {
                        this.DialogResult = false;
                        this.Close();
                        this.Owner = null;
                    }
                });
            });
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
