/*
 * Opens a separate window listing analyzed .NET files when the popup's button is clicked, but only
 * if a cached analysis result with items exists.
 */
using System.Windows;
using System.Windows.Controls;
using AppV_Manage.Analyzer;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using DataGrid = System.Windows.Controls.DataGrid;
using Image = System.Windows.Controls.Image;
using Window = System.Windows.Window;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for PkgStatsPopup.xaml
    /// </summary>
    public partial class PkgStatsPopup
    {

        private void Click_ViewDotNet(object sender, RoutedEventArgs e)
        {
            // The null check must come before Count; if nothing is cached or the list is empty,
            // the click does nothing.
            if (analyzed_DotNetFilesCached != null && analyzed_DotNetFilesCached.Items.Count > 0)
            {
                var v = new AnalyzedDotNetView(analyzed_DotNetFilesCached.Items, pkgitem, analyzed_applications);
                // Show is non-modal, so the popup stays usable and each click opens another
                // window.
                v.Show();
            };
        }
    }
    }
