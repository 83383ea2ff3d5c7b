/*
 * Builds a client connection group in a dialog, either a new one or a new version of an existing
 * group. The user moves packages from the client package list into an ordered selection and sets a
 * name, a priority and per-package optional and any-version flags. InitData has to run before the
 * buttons are used, because it binds both list boxes and creates the selection collection that
 * every handler works on. Add and Save each validate through NewCG_ValidateInputGroupData and
 * write a temporary XML file through NewCG_CreateTempFile. They then run
 * add-AppvClientConnectionGroup, in an in-process runspace for admin users or through an elevated
 * powershell.exe otherwise, and leave the outcome in TheCommand and TheResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for NewConnGroup.xaml
    /// </summary>
    public partial class NewConnGroup : Window
    {
        /// <summary>
        /// The caller's connection group collection, held by reference; it is read for the name
        /// uniqueness check and, when editing, for the group at EditingIndex.
        /// </summary>
        private ObservableCollection<ConnectionGroupItem> _ConnectionGroupCollectionCopy;
        /// <summary>
        /// The caller's package list, held by reference; it is the ItemsSource of
        /// listBoxNewCG_Pkgs, so that list box's SelectedIndex indexes straight into it in the add
        /// and remove handlers.
        /// </summary>
        private ObservableCollection<PkgItem> _ClientPkgCollectionCopy;
        /// <summary>
        /// The packages chosen for the group, bound to the lower list box; their sequence is the
        /// order in which Package elements are written to the XML file.
        /// </summary>
        private ObservableCollection<ConnItem> _SelectedConItems;
        /// <summary>
        /// Set true in the constructor; it selects the newer schema (appv prefix, DisplayName and
        /// IsOptional attributes) and turns on the any-version and mandatory-package checks.
        /// </summary>
        private bool R_UsingNewGroupFunctionality = false;
        /// <summary>
        /// Gray placeholder shown in the name box; validation treats this text the same as an empty
        /// name.
        /// </summary>
        private string Name_PromptString = "Enter a unique group name here...";
        /// <summary>
        /// -1 means a new group; otherwise it is the index into the group collection of the group
        /// being edited, set by InitData.
        /// </summary>
        private int EditingIndex = -1;
        private ObservableCollection<ConnectionGroupItem> ConnectionGroupCollectionCopy { get { return _ConnectionGroupCollectionCopy; } }
        private ObservableCollection<PkgItem> ClientPkgCollectionCopy { get { return _ClientPkgCollectionCopy; } }
        private ObservableCollection<ConnItem> SelectedConItems { get { return _SelectedConItems; } }
        /// <summary>
        /// Public, so the command text and outcome of the last Add or Save remain readable on the
        /// instance after the window closes.
        /// </summary>
        public string TheCommand = "";
        public string TheResult = "";

        /// <summary>
        /// Holds the fresh group id after Add, the edited group's id after InitData, and the fresh
        /// version id after Save.
        /// </summary>
        public string _NewGroupGuid = "";
        private readonly SolidColorBrush c_BrushBlack = new SolidColorBrush(Colors.Black);
        private readonly SolidColorBrush c_BrushLightGray = new SolidColorBrush(Colors.LightGray);

        /// <summary>
        /// Ticks the three option check boxes and sets R_UsingNewGroupFunctionality, which makes
        /// the newer group schema the one written.
        /// </summary>
        public NewConnGroup(bool obsoleteusenewgroupfeatures = true)
        {
            InitializeComponent();
            _NewGroupGuid = "";
            // always flag to use new stuff
            OptionalVersionId.IsChecked = true;
            R_UsingNewGroupFunctionality = true;
                OptionalVisiblilty.IsChecked = true;
                OptionalAnyVersion.IsChecked = true;
        }

        /// <summary>
        /// With ind &gt;= 0 it fills the form from that group and shows only Save; otherwise it
        /// shows the gray prompt name, priority 100 and only the Add button.
        /// </summary>
        public void InitData(ObservableCollection<ConnectionGroupItem> ConnectionGroupCollection, ObservableCollection<PkgItem> ClientPkgCollection, int ind = -1)
        {
            EditingIndex = ind;
            _ConnectionGroupCollectionCopy = ConnectionGroupCollection;
            _ClientPkgCollectionCopy = ClientPkgCollection;
            _SelectedConItems = new ObservableCollection<ConnItem>();
            if (EditingIndex >= 0)
            {
                Title = "Edit Existing Connection Group";
                // Suggest next _Number
                int num = GetGroupNameEndsIn_Number(_ConnectionGroupCollectionCopy[EditingIndex].Name);
                // Example: 'Office_3' gives num 3 and the suggested name 'Office_4', so the edited
                // version gets a name that differs from the current one.
                if (num > 0)
                {
                    // Keeps everything up to and including the last underscore and appends num +
                    // 1.
                    NewCG_Name.Text = _ConnectionGroupCollectionCopy[EditingIndex].Name.Substring(0, _ConnectionGroupCollectionCopy[EditingIndex].Name.LastIndexOf('_') + 1) + (num + 1);
                }
                else
                {
                    // 'Office' becomes 'Office_2'; 'Office_0' also lands here, because num is not
                    // above zero, and becomes 'Office_0_2'.
                    NewCG_Name.Text = _ConnectionGroupCollectionCopy[EditingIndex].Name + "_2";
                }
                NewCG_Name.Foreground = c_BrushBlack;
                NewCG_Prio.Text = _ConnectionGroupCollectionCopy[EditingIndex].Priority.ToString();
                // Save reads the group id from the collection again rather than from this field,
                // and it overwrites this field with the new version id.
                _NewGroupGuid = _ConnectionGroupCollectionCopy[EditingIndex].GroupId;
                // Copies of the group's ConnItems, so changing their flags or Order here leaves
                // ConnectionGroupCollection as it was when the dialog is cancelled.
                foreach (ConnItem c in _ConnectionGroupCollectionCopy[EditingIndex].ConnItemList)
                {
                    _SelectedConItems.Add(new ConnItem { PackageId = c.PackageId, VersionId = c.VersionId, DisplayVersionId = c.DisplayVersionId, Name = c.Name, IsOptionalItem = c.IsOptionalItem, AllowAnyVersion = c.AllowAnyVersion, Order = c.Order });
                }

                // Edit mode offers only Save, which keeps the existing group id; new mode offers
                // only Add, which creates a new one.
                NewCG_Add.Visibility = Visibility.Hidden;
                NewCG_Save.Visibility = Visibility.Visible;
            }
            else
            {
                NewCG_Name.Text = Name_PromptString;
                NewCG_Name.Foreground = c_BrushLightGray;
                NewCG_Prio.Text = "100";
                NewCG_Add.Visibility = Visibility.Visible;
                NewCG_Save.Visibility = Visibility.Hidden;
            }
            // Binding the package list here is what makes listBoxNewCG_Pkgs.SelectedIndex a valid
            // index into _ClientPkgCollectionCopy.
            listBoxNewCG_Pkgs.ItemsSource = ClientPkgCollectionCopy;
            listBoxNewCG_SelectedPkgs.ItemsSource = SelectedConItems;
        }

        /// <summary>
        /// Returns the integer after the last underscore, or 0 when there is no underscore or the
        /// tail does not parse: 'A_12' gives 12, while 'A_x' and 'A_' give 0. A tail such as '-1'
        /// parses to -1, which InitData treats like 0.
        /// </summary>
        private int GetGroupNameEndsIn_Number( string name)
        {
            // Try to find the number after the last separator char
            if (name.Contains("_"))
            {
                int sep1 = name.LastIndexOf('_');
                // test to see if it is an integer
                try
                {
                    // Convert.ToInt32 throws FormatException for non-numeric or empty text and
                    // OverflowException for values beyond int, and the catch turns both into a
                    // result of 0.
                    int lastverstr = Convert.ToInt32(name.Substring(sep1 + 1));
                    return lastverstr;

                }
                catch
                {
                    // probably not a valid number:  therefore we cannot modify the suggested name
                }
            }
            return 0;
        }
        /// <summary>
        /// Adds the package selected in the upper list to the end of the group. It refuses an exact
        /// PackageId and VersionId duplicate, and it refuses any version of a package already
        /// present with AllowAnyVersion set.
        /// </summary>
        private void NewCG_Add2Grp_Click(object sender, RoutedEventArgs e)
        {
            int num = listBoxNewCG_Pkgs.SelectedIndex;
            if (num >= 0 && num < listBoxNewCG_Pkgs.Items.Count)
            {
                // is this package already in the list; can't add if so
                foreach (ConnItem c in _SelectedConItems)
                {
                    if (_ClientPkgCollectionCopy[num].PackageId.Equals(c.PackageId) && _ClientPkgCollectionCopy[num].VersionId.Equals(c.VersionId))
                    {
                        MessageBox.Show("This package is already in the group.", "Add to Group Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else if (_ClientPkgCollectionCopy[num].PackageId.Equals(c.PackageId) && this.R_UsingNewGroupFunctionality && c.AllowAnyVersion)
                    {
                        // An entry with AllowAnyVersion stands for every version of that package,
                        // so adding a second version of the same PackageId is refused.
                        MessageBox.Show("This package is already in the group with the 'anyversion' option.", "Add to Group Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // convert the package object into a connectiongroupitem object

                ConnItem newitem = new ConnItem();
                newitem.Name = _ClientPkgCollectionCopy[num].Name;
                newitem.PackageId = _ClientPkgCollectionCopy[num].PackageId;
                newitem.VersionId = _ClientPkgCollectionCopy[num].VersionId;
                // The item starts out showing its real version; NewCG_FixupInputGroupData and the
                // any-version check box later switch the display to '*'.
                newitem.DisplayVersionId = newitem.VersionId;
                // With three items already present the new item gets Order 3, which matches its
                // index in the collection.
                newitem.Order = _SelectedConItems.Count;  // always add to bottom
                _SelectedConItems.Add(newitem);
            }
        }

        /// <summary>
        /// Finds the package selected in the upper package list, not in the group list, and removes
        /// the group entry with the same PackageId and VersionId. If nothing is selected or no
        /// entry matches, the error box is shown.
        /// </summary>
        private void NewCG_RemoveFromGrp_Click(object sender, RoutedEventArgs e)
        {
            bool itemremoved = false;
            int num = listBoxNewCG_Pkgs.SelectedIndex;
            if (num >= 0 && num < listBoxNewCG_Pkgs.Items.Count)
            {
                // find this package in the list and remove it
                foreach (ConnItem c in _SelectedConItems)
                {
                    if (_ClientPkgCollectionCopy[num].PackageId.Equals(c.PackageId) && _ClientPkgCollectionCopy[num].VersionId.Equals(c.VersionId))
                    {
                        itemremoved = true;
                        _SelectedConItems.Remove(c);
                        // The break is required because the collection was just modified, and the
                        // foreach enumerator would throw on its next step.
                        break;
                    }
                }
            }
            if (itemremoved)
            {
                // Renumbers Order to match positions after the gap: orders 0,1,2,3 with entry 1
                // removed become 0,1,2.
                int num2 = 0;
                foreach (ConnItem d in _SelectedConItems)
                {
                    d.Order = num2++;
                }
            }
            else
            {
                MessageBox.Show("This package is not in the group.", "Remove From Group Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Swaps the selected group entry with the one above it and shifts both Order values by
        /// one, so each Order keeps matching its position.
        /// </summary>
        private void NewCG_Up_Click(object sender, RoutedEventArgs e)
        {
            int num = listBoxNewCG_SelectedPkgs.SelectedIndex;
            if (num >= 0 && num < listBoxNewCG_SelectedPkgs.Items.Count)
            {
                if (num != 0)
                {
                    ConnItem a = _SelectedConItems[num];
                    ConnItem b = _SelectedConItems[num - 1];
                    a.Order--;
                    b.Order++;
                    // The higher index is removed first so that num - 1 still points at b. For num
                    // 2, a's Order goes from 2 to 1 and b's from 1 to 2; a is reinserted at 1 and
                    // b at 2.
                    _SelectedConItems.RemoveAt(num);
                    _SelectedConItems.RemoveAt(num - 1);
                    _SelectedConItems.Insert(num - 1, a);
                    _SelectedConItems.Insert(num, b);
                    listBoxNewCG_SelectedPkgs.ItemsSource = SelectedConItems;
                    listBoxNewCG_SelectedPkgs.InvalidateVisual();
                }
                else
                {
                    MessageBox.Show("Cannot move above top of group.", "Reorder Up within Group Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Mirror of NewCG_Up_Click: it swaps the selected entry with the one below, and the last
        /// entry cannot move down.
        /// </summary>
        private void NewCG_Down_Click(object sender, RoutedEventArgs e)
        {
            int num = listBoxNewCG_SelectedPkgs.SelectedIndex;
            if (num >= 0 && num < listBoxNewCG_SelectedPkgs.Items.Count)
            {
                if (num != listBoxNewCG_SelectedPkgs.Items.Count - 1)
                {
                    ConnItem a = _SelectedConItems[num];
                    ConnItem b = _SelectedConItems[num + 1];
                    a.Order++;
                    b.Order--;
                    // Again the higher index is removed first so that num stays valid; b is then
                    // inserted at num and a at num + 1.
                    _SelectedConItems.RemoveAt(num + 1);
                    _SelectedConItems.RemoveAt(num);
                    _SelectedConItems.Insert(num, b);
                    _SelectedConItems.Insert(num + 1, a);
                    listBoxNewCG_SelectedPkgs.ItemsSource = SelectedConItems;
                    listBoxNewCG_SelectedPkgs.InvalidateVisual();
                }
                else
                {
                    MessageBox.Show("Cannot move below bottom of group.", "Reorder Down within Group Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }

        /// <summary>
        /// Creates a new group from fresh GUIDs for both the group id and the version id. The
        /// window closes after the cmdlet step unless an exception reaches the outer catch. In that
        /// case it stays open and the command and result are passed to the main window's result
        /// display.
        /// </summary>
        private void NewCG_BAdd_Click(object sender, RoutedEventArgs e)
        {
            int useprio = NewCG_ValidateInputGroupData();
            if(useprio >= 0)
            {
                _NewGroupGuid = NewGuidString();
                // A null path means writing the XML failed; nothing is run, and the window stays
                // open without a message.
                string newfile = NewCG_CreateTempFile(useprio, _NewGroupGuid,NewGuidString());
                if (newfile != null)
                {
                    try
                    {
                        TheResult = "File " + newfile + "Written\r\n";
                        // always try to use PS first
                        if (((MainWindow)Application.Current.MainWindow).IsUserAnAdmin)
                        {
                            // Admin users run the cmdlet in an in-process runspace, so its
                            // returned objects and error records can be read directly here.
                            Runspace myRunSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                            myRunSpace.Open();
                            // When the main window asks for it, a setup script runs first in the
                            // same runspace. It holds the text from PSRemoteSignedString, plus an
                            // Import-Module line when PSImportString returns something.
                            if (((MainWindow)Application.Current.MainWindow).R_RequirePSImport)
                            {
                                RunspaceInvoke scriptInvoker = new RunspaceInvoke(myRunSpace);
                                string cmdstr = ((MainWindow)Application.Current.MainWindow).PSRemoteSignedString();
                                string mstr = ((MainWindow)Application.Current.MainWindow).PSImportString();
                                if (mstr.Length > 0)
                                {
                                    cmdstr = cmdstr + "\r\nImport-Module " + mstr;
                                }
                                // This runs before the pipeline is created, so a module imported
                                // here is loaded in the runspace the cmdlet uses.
                                scriptInvoker.Invoke(cmdstr);
                            }
                            Pipeline pipeline = myRunSpace.CreatePipeline();
                            Command myCommand = new Command("add-AppvClientConnectionGroup");
                            myCommand.Parameters.Add("Path", newfile);
                            pipeline.Commands.Add(myCommand);
                            // TheCommand is only a readable record for logs and display; the
                            // pipeline receives the path as a Path parameter, not through this
                            // string.
                            TheCommand = myCommand.CommandText + " -Path " + newfile;
                            var results = pipeline.Invoke();
                            MainWindow.DumpToTextLog(8, "ConnectionGroup Add ViaPS:  num results=" + results.Count.ToString());
                            // Each error record is logged and shown in its own message box, and
                            // TheResult ends up holding the text of the last one read.
                            if (pipeline.HadErrors)
                            {
                                while (!pipeline.Error.EndOfPipeline)
                                {
                                    string psError = "";
                                    var value = pipeline.Error.Read() as PSObject;
                                    if (value != null)
                                    {
                                        if (psError.Length > 0) { psError += "\n"; }
                                        psError += value.ToString();
                                        MainWindow.DumpToTextLog(1, "CreateConnGroup ErrorResult=" + value.ToString());
                                    }
                                    MessageBox.Show(psError, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    TheResult = "ERROR: " + psError;
                                }
                            }
                            else
                            {
                                // On success TheResult lists the ToString of each returned object,
                                // separated by spaces.
                                TheResult = "OK: ";
                                foreach (PSObject result in results)
                                {
                                    TheResult = TheResult + result.ToString() + " ";
                                }
                            }
                        }
                        else
                        {
                            // The path goes inside a single-quoted PowerShell string, where a
                            // quote is written as two quotes: a'b.xml becomes 'a''b.xml'.
                            TheCommand = "add-AppvClientConnectionGroup -Path '" + newfile.Replace("'", "''") + "'";
                            string cmdstr = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + TheCommand;
                            try
                            {
                                // The runas verb needs UseShellExecute set to true, which also
                                // rules out redirecting the output, so the cmdlet's output and
                                // errors are not captured here.
                                ProcessStartInfo startInfo = new ProcessStartInfo("powershell.exe", cmdstr)
                                {
                                    Verb = "runas",
                                    WindowStyle = ProcessWindowStyle.Hidden,
                                    RedirectStandardOutput = false,
                                    RedirectStandardError = false,
                                    UseShellExecute = true,
                                    LoadUserProfile = true,
                                    CreateNoWindow = true,
                                };
                                Process runAsProcess = new Process { StartInfo = startInfo };
                                runAsProcess.Start();
                                // Waits at most 30 seconds for the elevated process. Its exit code
                                // is not read, so TheResult is set to OK once Start has returned.
                                runAsProcess.WaitForExit(30000); // wait 30 secs max
                                runAsProcess.Dispose();
                                TheResult = "OK";
                            }

                            catch (Exception ex)
                            {
                                // Start throws, for example, when the elevation prompt is
                                // declined; the message is logged, and the window still closes
                                // afterwards.
                                TheResult = "ERROR in UNC_BPublishGlobally_Click using RunAs: " + ex.Message;
                                MainWindow.DumpToTextLog(1, TheResult);
                            }
                        }
                        // now finally close the window
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        TheResult = TheResult + "ERROR in NewConnectionGroup_Click: " + ex.Message + "\r\nFile=" + newfile;
                        MainWindow.DumpToTextLog(1, TheCommand);
                        MainWindow.DumpToTextLog(1, TheResult);
                        ((MainWindow)Application.Current.MainWindow).AddPsResultInfo(TheCommand, TheResult);
                    }
                }

            }
        }

        /// <summary>
        /// Builds a GUID string by hex-encoding the 16 bytes of a new Guid in ToByteArray order,
        /// with a dash after bytes 3, 5, 7 and 9. That gives the 8-4-4-4-12 layout of 36
        /// characters. ToByteArray stores the first three fields little-endian, so the text differs
        /// from Guid.ToString for the same value, but each call is still a new random id.
        /// </summary>
        private string NewGuidString()
        {
            string utype_str = "";
            Guid utype = Guid.NewGuid();
            byte[] x = utype.ToByteArray();
            for (int i = 0; i < x.Length; i++)
            {
                utype_str += x[i].ToString("x2");
                switch (i)
                {
                    case 3:
                    case 5:
                    case 7:
                    case 9:
                        utype_str = utype_str + "-";
                        break;
                    default:
                        break;
                }
            }
            return utype_str;
        }

        /// <summary>
        /// Writes a new version of the edited group: the file keeps the group's existing GroupId as
        /// AppConnectionGroupId and gets a fresh version id. The cmdlet and result handling match
        /// NewCG_BAdd_Click.
        /// </summary>
        private void NewCG_BSave_Click(object sender, RoutedEventArgs e)
        {
            int useprio = NewCG_ValidateInputGroupData();
            if (useprio >= 0)
            {
                _NewGroupGuid = NewGuidString();
                // EditingIndex is at least zero here, because InitData makes the Save button
                // visible only in edit mode.
                string newfile = NewCG_CreateTempFile(useprio,this._ConnectionGroupCollectionCopy[EditingIndex].GroupId, _NewGroupGuid);
                if (newfile != null)
                {
                    try
                    {
                        TheResult = "File " + newfile + "Written\r\n";
                        // always try to use PS first
                        if (((MainWindow)Application.Current.MainWindow).IsUserAnAdmin)
                        {
                            Runspace myRunSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                            myRunSpace.Open();
                            if (((MainWindow)Application.Current.MainWindow).R_RequirePSImport)
                            {
                                RunspaceInvoke scriptInvoker = new RunspaceInvoke(myRunSpace);
                                string cmdstr = ((MainWindow)Application.Current.MainWindow).PSRemoteSignedString();
                                string mstr = ((MainWindow)Application.Current.MainWindow).PSImportString();
                                if (mstr.Length > 0)
                                {
                                    cmdstr = cmdstr + "\r\nImport-Module " + mstr;
                                }
                                scriptInvoker.Invoke(cmdstr);
                            }
                            Pipeline pipeline = myRunSpace.CreatePipeline();
                            Command myCommand = new Command("add-AppvClientConnectionGroup");
                            myCommand.Parameters.Add("Path", newfile);
                            pipeline.Commands.Add(myCommand);
                            TheCommand = myCommand.CommandText + " -Path " + newfile;
                            var results = pipeline.Invoke();
                            MainWindow.DumpToTextLog(8,"ConnectionGroup Edit ViaPS:  num results=" + results.Count.ToString());
                            if (pipeline.HadErrors)
                            {
                                while (!pipeline.Error.EndOfPipeline)
                                {
                                    string psError = "";
                                    var value = pipeline.Error.Read() as PSObject;
                                    if (value != null)
                                    {
                                        if (psError.Length > 0) { psError += "\n"; }
                                        psError += value.ToString();
                                        MainWindow.DumpToTextLog(1, "SaveConnGroup ErrorResult=" + value.ToString());
                                    }
                                    MessageBox.Show(psError, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    TheResult = "ERROR: " + psError;
                                }
                            }
                            else
                            {
                                TheResult = "Ok: ";
                                foreach (PSObject result in results)
                                {
                                    TheResult = TheResult + result.ToString() + " ";
                                }
                            }
                        }
                        else
                        {
                            TheCommand = "add-AppvClientConnectionGroup -Path '" + newfile.Replace("'", "''") + "'";
                            string cmdstr = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + TheCommand;
                            try
                            {
                                ProcessStartInfo startInfo = new ProcessStartInfo("powershell.exe", cmdstr)
                                {
                                    Verb = "runas",
                                    CreateNoWindow = true,
                                    WindowStyle = ProcessWindowStyle.Hidden,
                                    RedirectStandardOutput = false,
                                    RedirectStandardError = false,
                                    UseShellExecute = true,
                                    LoadUserProfile = true,
                                };
                                Process runAsProcess = new Process { StartInfo = startInfo };
                                runAsProcess.Start();
                                runAsProcess.WaitForExit(30000);
                                runAsProcess.Dispose();
                                TheResult = "OK";
                            }
                            catch (Exception ex)
                            {
                                TheResult = "ERROR in UNC_BPublishGlobally_Click using RunAs: " + ex.Message;
                                MainWindow.DumpToTextLog(1, TheResult);
                            }
                        }
                        // now finally close the window
                        Close();
                    }
                    catch (Exception ex)
                    {
                        TheResult = TheResult + "ERROR in SaveConnectionGroup_Click: " + ex.Message + "\r\nFile=" + newfile;
                        MainWindow.DumpToTextLog(1, TheCommand);
                        MainWindow.DumpToTextLog(1, TheResult);
                        ((MainWindow)Application.Current.MainWindow).AddPsResultInfo(TheCommand, TheResult);
                    }
                }
            }
        }

        /// <summary>
        /// Closes without writing a file or running a command; the caller's collections are not
        /// changed by this dialog's selection edits.
        /// </summary>
        private void NewCG_BCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns the parsed priority (zero or more) when the form is valid, or -1 after showing
        /// the reason. The checks run in order: a name is present, the priority is numeric and not
        /// negative, the name is unique, there is at least one package, and at least one package is
        /// mandatory. Only after all of them pass are the display versions fixed up for the XML
        /// writer.
        /// </summary>
        private int NewCG_ValidateInputGroupData()
        {
            int useprio = -1;
            // check input data
            // group name cannot be blank
            if (NewCG_Name.Text.Equals(Name_PromptString) || NewCG_Name.Text.Length == 0)
            {
                MessageBox.Show("You must enter a name first.", "Input Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            }
            // and priority must be a number
            try
            {
                // '100' gives 100, '-5' is rejected just below, and 'abc' or an empty box throws
                // into the catch.
                useprio = Convert.ToInt32(NewCG_Prio.Text);
                if (useprio < 0)
                {
                    MessageBox.Show("Priority must be greater than or equal to zero.", "Input Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                    return -1;
                }
            }
            catch
            {
                MessageBox.Show("You must enter a numeric priority.", "Input Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            }
            // check name to see if it is unique
            foreach (ConnectionGroupItem d in ConnectionGroupCollectionCopy)
            {
                // The EditingIndex test limits the uniqueness check to new groups, so an edited
                // group may keep a name that already exists in the collection.
                if (d.Name.Equals(NewCG_Name.Text) && EditingIndex == -1)
                {
                    MessageBox.Show("Requested Group Name is not unique.", "Input Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                    return -1;
                }
            }
            // and the selected packages list count must be  >= 1
            if (listBoxNewCG_SelectedPkgs.Items.Count == 0)
            {
                MessageBox.Show("Add one or more packages first.", "Input Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            }
            else if (R_UsingNewGroupFunctionality && !IsOneItemMandatory())
            {
                MessageBox.Show("At least one package must be mandatory", "Input Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            }
            NewCG_FixupInputGroupData();
            return useprio;
        }

        /// <summary>
        /// True when any selected item has IsOptionalItem false; an empty selection gives false.
        /// </summary>
        private bool IsOneItemMandatory()
        {
            bool mand = false;
            foreach (ConnItem c in _SelectedConItems)
            {
                if (!c.IsOptionalItem)
                {
                    mand = true;
                }
            }
            return mand;
        }

        /// <summary>
        /// Sets each item's DisplayVersionId, which the XML file writes as its VersionId: '*' for
        /// any-version items and the real VersionId for the others.
        /// </summary>
        private void NewCG_FixupInputGroupData()
        {
            // if any are anyversion, fixup so all the wild cards are set and version numbers taken out
            if (R_UsingNewGroupFunctionality)
            {
                foreach (ConnItem c in _SelectedConItems)
                {
                    if (c.AllowAnyVersion)
                    {
                        c.DisplayVersionId = "*";
                    }
                    else
                    {
                        c.DisplayVersionId = c.VersionId;
                    }
                }
            }
        }

        // create PS importable file to add connection group - it will have good data in it if we get here
        private string NewCG_CreateTempFile(int useprio, string CG_Id,string CG_VerId)
        {
            // write out the temp file for PS Importing
            string tempFile = System.IO.Path.GetTempPath() + Path.GetRandomFileName() + ".xml";
            // Writes the group as UTF-16 XML to a randomly named file in the temp folder and
            // returns its path, or null if any step throws. The root element carries the group id,
            // version id, priority and name, followed by one Package element per selected item in
            // list order.
            try
            {
                MainWindow.DumpToTextLog(8, "NewCG requested on " + listBoxNewCG_SelectedPkgs.Items.Count.ToString() + " Packages");
                // note:  add-appvconnectiongroup uses unicode encoding 4/20/18
                XmlTextWriter w = new XmlTextWriter(tempFile, System.Text.Encoding.Unicode);
                w.WriteStartDocument();
                // AppConnectionGroup
                if (R_UsingNewGroupFunctionality)
                {
                    // The newer schema puts the appv prefix on every element and declares it next
                    // to the default namespace; the older form uses unprefixed names and only a
                    // default namespace.
                    w.WriteStartElement("appv:AppConnectionGroup", "appv");
                }
                else
                {
                    w.WriteStartElement("AppConnectionGroup", "appv");
                }
                // namespaces
                if (R_UsingNewGroupFunctionality)
                {
                    w.WriteAttributeString("xmlns", "http://schemas.microsoft.com/appv/2014/virtualapplicationconnectiongroup");
                    w.WriteAttributeString("xmlns:appv", "http://schemas.microsoft.com/appv/2014/virtualapplicationconnectiongroup");
                }
                else
                {
                    // Connection group
                    w.WriteAttributeString("xmlns", "http://schemas.microsoft.com/appv/2010/virtualapplicationconnectiongroup");
                }
                // AppConnectionGroupId is the actual connecitongroup guid, VersionId is a new one
                w.WriteAttributeString("AppConnectionGroupId", CG_Id);
                w.WriteAttributeString("VersionId", CG_VerId);
                w.WriteAttributeString("Priority", useprio.ToString());
                w.WriteAttributeString("DisplayName", NewCG_Name.Text);

                // Packages is a list of packages in the group
                if (R_UsingNewGroupFunctionality)
                {
                    w.WriteStartElement("appv:Packages", "appv");
                }
                else
                {
                    w.WriteStartElement("Packages", "appv");
                }
                foreach (ConnItem c in _SelectedConItems)
                {
                    if (R_UsingNewGroupFunctionality)
                    {
                        w.WriteStartElement("appv:Package", "appv");
                    }
                    else
                    {
                        w.WriteStartElement("Package", "appv");
                    }
                    w.WriteAttributeString("PackageId", c.PackageId);
                    // DisplayVersionId is written rather than VersionId, so any-version items
                    // appear with '*'.
                    w.WriteAttributeString("VersionId", c.DisplayVersionId);
                    if (R_UsingNewGroupFunctionality)
                    {
                        w.WriteAttributeString("DisplayName", c.Name);
                        // bool.ToString gives 'True' or 'False'; lowering the case gives the
                        // 'true' or 'false' form used by XML boolean values.
                        w.WriteAttributeString("IsOptional", c.IsOptionalItem.ToString().ToLower());
                    }
                    w.WriteEndElement();
                }
                // The first call closes Packages and the second closes AppConnectionGroup, in
                // reverse order of opening.
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                // Close flushes the writer and releases the file before its path is handed to
                // PowerShell.
                w.Close();
                return tempFile;
            }
            catch
            {
            }
            // Reached only through the catch; both callers skip the cmdlet step when they get
            // null.
            return null;
        }
        /// <summary>
        /// Clears the gray placeholder and switches to black text when the user clicks, hovers over
        /// or types in the name box. A typed name no longer equals the prompt, so later events
        /// leave it alone.
        /// </summary>
        private void ClearOutPromptName()
        {
            if (NewCG_Name.Text.Equals(Name_PromptString))
            {
                NewCG_Name.Text = "";
                NewCG_Name.Foreground = c_BrushBlack;
                NewCG_Name.InvalidateVisual();
            }

        }
        private void NewCG_Name_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClearOutPromptName();
        }

        private void NewCG_Name_MouseEnter(object sender, MouseEventArgs e)
        {
            ClearOutPromptName();
        }

        private void NewCG_Name_KeyDown(object sender, KeyEventArgs e)
        {
            ClearOutPromptName();
        }

        private void listBoxNewCG_Pkgs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sizes both list boxes from the new window size: a window 580 high gives each list 200,
        /// and a window 600 wide makes each 500 wide.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // stretch out the listbox
            double deltaHeights = e.NewSize.Height - 180;
            listBoxNewCG_Pkgs.Height = deltaHeights / 2;
            listBoxNewCG_SelectedPkgs.Height = deltaHeights / 2;
            double deltaWidths = e.NewSize.Width - 100;
            listBoxNewCG_Pkgs.Width = deltaWidths;
            listBoxNewCG_SelectedPkgs.Width = deltaWidths;
        }

        /// <summary>
        /// If IsOneItemMandatory finds no mandatory item after this check, the box is unchecked
        /// again, keeping at least one package mandatory as validation also requires.
        /// </summary>
        private void IsOptionalItem_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsOneItemMandatory())
            {
                MessageBox.Show("At least one package must be mandatory", "Input Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                ((CheckBox)sender).IsChecked = false;
            }
        }

        /// <summary>
        /// Shows '*' in the version column while any-version is ticked and the real VersionId when
        /// it is cleared. The item comes from the DataContext of the element that raised the event,
        /// so a source that is not a ConnItem row does nothing.
        /// </summary>
        private void IsAnyVersion_Checked(object sender, RoutedEventArgs e)
        {
            ConnItem c = ((FrameworkElement)e.OriginalSource).DataContext as ConnItem;
            if (c != null)
            {
                CheckBox cb = sender as CheckBox;
                if (cb.IsChecked.GetValueOrDefault())
                {
                    c.DisplayVersionId = "*";
                    // Refresh re-reads the items so the version column shows the changed
                    // DisplayVersionId.
                    listBoxNewCG_SelectedPkgs.Items.Refresh();
                }
                else
                {
                    c.DisplayVersionId = c.VersionId;
                    listBoxNewCG_SelectedPkgs.Items.Refresh();
                    // An item whose stored VersionId is itself '*' has no concrete version to fall
                    // back to, so the user is told to remove it and add it again.
                    if (c.DisplayVersionId.Equals("*"))
                    {
                        MessageBox.Show("VersionID required; remove and re-add package to group.", "Input Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                        cb.IsChecked = false;
                    }
                }
            }
        }
    }
}
