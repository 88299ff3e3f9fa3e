/*
 * Shows the help window: it labels the running assembly's major and minor version, loads the RTF
 * help file from the current directory into the frame, and opens web pages on image clicks.
 */
using System.Windows;
using System.IO;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics;
using System.Reflection;
using System;

namespace Wellalin.PICalc
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : Window
    {
        /// <summary>
        /// Constructs the help frame, and loads the help file into it.
        /// </summary>
        public Help()
        {
            InitializeComponent();

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            lblVersion.Content = "PICalc v" + version.Major + "." + version.Minor;

            // Load help file.
            using (FileStream file = File.Open("PICalc Help.rtf", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                FlowDocument doc = new FlowDocument();
                TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
                // Loading into a range over the new empty document fills it with the RTF content;
                // a missing file makes File.Open throw, so the window cannot be constructed.
                range.Load(file, DataFormats.Rtf);
                fraHelp.Document = doc;
            }
        }

        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Any failure to start the browser is ignored, so the click has no effect instead of
            // crashing the window.
            try
            {
                Process.Start("http://tools-site.example/recruitment");
            }
            catch (Exception)
            { }
        }
        
        private void Button_Click_1(object sender, RoutedEventArgs e) { Close(); }

        private void Image_MouseUp_2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("http://tools-site.example/picalc");
            }
            catch (Exception)
            { }
        }
    }
}
