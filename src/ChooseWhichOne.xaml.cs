/*
 * A modal picker dialog. SetupGui sets the label and any non-empty column headings and fills a
 * data grid with name and group-or-package rows. The Apply button sets SelectedIndex to the
 * position of the first collection row whose Name and GroupOrPackage equal those of the chosen
 * row, then closes with DialogResult true. Cancel sets SelectedIndex to -1 and closes with false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace AppV_Manage
{
    public class ClassOfGroupsAndPackages
    {
        public string Name { get; set; }
        public string GroupOrPackage { get; set; }
    }
    public partial class ChooseWhichOne : Window
    {
        public ObservableCollection<ClassOfGroupsAndPackages> SomethingsCollection
        {
            get { return _SomethingsCollection; }
        }
        /// <summary>
        /// -1 means nothing was chosen; only the apply handler sets it to a row position.
        /// </summary>
        public int SelectedIndex = -1;
        private ObservableCollection<ClassOfGroupsAndPackages> _SomethingsCollection = new ObservableCollection<ClassOfGroupsAndPackages>();

        public ChooseWhichOne()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rows are appended to the existing collection, so a second call adds to the first list
        /// instead of replacing it. A null or empty heading leaves that column header as it was.
        /// </summary>
        public void SetupGui(string mainlabel, string columnheading0, string columnheading1, List<ClassOfGroupsAndPackages> somethings)
        {
            Somethings_label1.Content = mainlabel;
            if (columnheading0 != null && columnheading0.Length > 0) this.HeaderC0.Header = columnheading0;
            if (columnheading1 != null && columnheading1.Length > 0) this.HeaderC1.Header = columnheading1;

            foreach (ClassOfGroupsAndPackages poi in somethings)
            {
                _SomethingsCollection.Add(poi);
            }
            this.DG_OfSomethings.ItemsSource = SomethingsCollection;
            this.DG_OfSomethings.Items.Refresh();
        }
        private void Somethings_CancelBt_Click(Object sender, RoutedEventArgs e)
        {
            this.SelectedIndex = -1;
            this.DialogResult = false;
        }
        private void Somethings_ApplyBt_Click(Object sender, RoutedEventArgs e)
        {
            // Process data entry 
            int rowindex = this.DG_OfSomethings.SelectedIndex;
            // With no row selected, rowindex is -1 and the dialog stays open.
            if (rowindex < 0) return;
            ClassOfGroupsAndPackages thepoi = (ClassOfGroupsAndPackages)this.DG_OfSomethings.Items[rowindex];
            // The match is by value rather than grid position, so if two rows hold the same name
            // and type, the earlier one's index is returned.
            for (int looprow = 0; looprow < SomethingsCollection.Count; looprow++)
            {
                if (thepoi.GroupOrPackage.Equals(SomethingsCollection[looprow].GroupOrPackage) &&
                    thepoi.Name.Equals(SomethingsCollection[looprow].Name) 
                    )
                {
                    this.SelectedIndex = looprow;
                    break;
                }
            }
            // In WPF, setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return this value.
            this.DialogResult = true;
        }
    }
}
