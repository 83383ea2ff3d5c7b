/*
 * Keeps a newest-first log of PowerShell commands and their outcomes in _PsResultCollection, which
 * the DG_PSErrors grid shows. Entries get increasing record numbers from
 * PsResultCollection_NextRecord. They are either added directly or built with CreatePsResultInfo
 * and added later through the PSError overload. Clearing from the button also resets the numbering
 * to 1.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace AppV_Manage
{
    public partial class MainWindow : Window
    {

        public ObservableCollection<PSError> PsResultCollection => _PsResultCollection;

        private void InitTabPsResults()
        {
            DG_PSErrors.ItemsSource = PsResultCollection;
        }

        private void ClearTabPsResults(bool refresh)
        {
            _PsResultCollection.Clear();
            if (refresh) UpdateTabPsResults();
        }

        /// <summary>
        /// The grid refresh takes the collection's lock. The clear button is enabled unless the
        /// role is view-only for PowerShell.
        /// </summary>
        private void UpdateTabPsResults()
        {
            lock (_PsResultCollection)
            {
                DG_PSErrors.Items.Refresh();
            }

            if (R_RoleTabFeatures.ViewOnlyPowerShell == false)
            {
                PS_ClearResults.IsEnabled = true;
            }
            else
            {
                PS_ClearResults.IsEnabled = false;
            }
        }

        /// <summary>
        /// Inside the lock, the counter is read and bumped together, so two callers never get the
        /// same record number. Null command or result text is stored as an empty string.
        /// </summary>
        public void AddPsResultInfo(string command, string result)
        {
            try
            {
                PSError er = new PSError();
                lock (_PsResultCollection)
                {
                    er.RecordNo = PsResultCollection_NextRecord++;
                    if (command != null)
                    {
                        er.TheCommand = command;
                    }
                    else
                    {
                        er.TheCommand = "";
                    }
                    if (result != null)
                    {
                        er.TheResult = result;
                    }
                    else
                    {
                        er.TheResult = "";
                    }
                    // Inserting at 0 keeps the newest entry at the top of the grid.
                    _PsResultCollection.Insert(0, er);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds an entry that was built earlier and keeps the record number it already has. An
        /// entry with a null command is dropped.
        /// </summary>
        public void AddPsResultInfo(PSError er)
        {
            try
            {
                if (er.TheCommand == null) return;
                lock (_PsResultCollection)
                {
                    _PsResultCollection.Insert(0, er);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Numbers and fills an entry without adding it, so the caller can add it later through the
        /// PSError overload.
        /// </summary>
        public PSError CreatePsResultInfo(string command, string result)
        {
            try
            {
                PSError er = new PSError();
                lock (_PsResultCollection)
                {
                    er.RecordNo = PsResultCollection_NextRecord++;
                    if (command != null)
                    {
                        er.TheCommand = command;
                    }
                    else
                    {
                        er.TheCommand = "";
                    }
                    if (result != null)
                    {
                        er.TheResult = result;
                    }
                    else
                    {
                        er.TheResult = "";
                    }
                }
                return er;
            }
            catch
            {
            }

            return null;
        }


        /// <summary>
        /// Resetting the counter here means record numbers restart at 1 after the log is cleared.
        /// </summary>
        private void PS_ClearResults_Click(object sender, RoutedEventArgs e)
        {
            lock (_PsResultCollection)
            {
                _PsResultCollection.Clear();
                PsResultCollection_NextRecord = 1;
            }
        }


    }   // MainWindow class
}   // AppV_Manage namespace
