using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Threading;
using Google.Apis.Drive.v2;

namespace Wellalin.PICalc
{
    public partial class GoogleDrive : Window
    {
        /// <summary>
        /// Create just this popup dialog.
        /// </summary>
        /// <param name="url">The URL link of granting access permission.</param>
        public GoogleDrive(string url)
        {
            InitializeComponent();
            this.url = url;
        }

        /// <summary>
        /// The 9-digit authentication code.
        /// </summary>
        public string AuthCode
        {
            get { return txtCode.Text; }
        }

        /// <summary>
        /// Close this window if the 9-digit authentication code is received.
        /// </summary>
        private void txtCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The window closes once all nine digits are there, whether typed or pasted; a
            // shorter text keeps it open for more input.
            if (txtCode.Text.Length >= 9)
            {
                // Close this window automatically.
                Close();
            }
        }

        /// <summary>
        /// Read the 9-digit code from Clipboard.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Non-text clipboard content is ignored; setting Text raises TextChanged, which closes
            // the window once the code is complete.
            if (Clipboard.ContainsText())
                txtCode.Text = Clipboard.GetText();
        }

        /// <summary>
        /// Open the web page to get the authentication code.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // The page opens five seconds after the window loads, on a pool thread, so neither the
            // wait nor Process.Start blocks the UI thread.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    Thread.Sleep(5000);
                    Process.Start(url);
                });
        }

        private string url;
    }
}
