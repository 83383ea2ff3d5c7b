/*
 * A WPF window that hosts the ThisBrowser browser control and shows either a publishing server
 * test response or an XML file. Both methods set the window title and then navigate. Any exception
 * is shown in a message box and written to the text log at level 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AppV_Manage
{
    public partial class BrowserDisplay : Window
    {
        public BrowserDisplay()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The name is navigated to exactly as given; type only appears in the title.
        /// </summary>
        public void PostSyncRequest(string name, string type)
        {
            try
            {
                this.Title = "Test Results for Publishing Server for " + type + " Publishing";
                this.ThisBrowser.Navigate(name);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Unable to get Publishing Server Content");
                MainWindow.DumpToTextLog(1, "PubSvr Test returns error: " + e.Message);
            }
        }
        public void DisplayXmlFile(string title, string filename)
        {
            try
            {
                string target;
                // A leading backslash, or an HTTP or FILE prefix checked without regard to case
                // (so HTTPS also matches), is used unchanged. Anything else is prefixed, so
                // C:\x.xml becomes File:\C:\x.xml.
                if (filename.StartsWith("\\"))
                {
                    target = filename;
                }
                else if (filename.ToUpper().StartsWith("HTTP"))
                {
                    target = filename;
                }
                else if (filename.ToUpper().StartsWith("FILE"))
                {
                    target = filename;
                }
                else
                {
                    target = "File:\\" + filename;
                }
                this.Title = title + " " + target;
                this.ThisBrowser.Navigate(target);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Unable to open requested XML file");
                MainWindow.DumpToTextLog(1, "XML file display error: " + e.Message);
            }
        }
    }
}
