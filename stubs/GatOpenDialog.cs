// Stand-in for Gat.Controls.OpenDialogView / OpenDialogViewModel (a folder and file chooser from a
// library no registry serves). Only the members the program calls are here; Show() hands on to the
// Windows Forms folder dialog, as its only caller always sets IsDirectoryChooser.
using System.Windows.Forms;

namespace Gat.Controls
{
    /// <summary>The chooser; its DataContext is the OpenDialogViewModel that shows it.</summary>
    public class OpenDialogView
    {
        private readonly OpenDialogViewModel _viewModel = new OpenDialogViewModel();

        public object DataContext { get { return _viewModel; } }

        /// <summary>Makes the folder the one the dialog opens at.</summary>
        public void AddFolderToInitializedList(string path)
        {
            _viewModel.InitialFolder = path;
        }
    }

    public class OpenDialogViewModel
    {
        internal string InitialFolder { get; set; }

        public bool IsDirectoryChooser { get; set; }
        public string Caption { get; set; }
        // The label and hint of the original chooser's typed-name field; the Windows Forms dialogs
        // have no such field, so these are only kept.
        public string ExtraComment { get; set; }
        public string FileNameText { get; set; }

        public OpenDialogItem SelectedFolder { get; private set; }
        public OpenDialogItem SelectedFile { get; private set; }

        /// <summary>Shows the folder dialog; true when the user chose a folder. No file is ever chosen.</summary>
        public bool? Show()
        {
            SelectedFolder = null;
            SelectedFile = null;
            using (var dialog = new FolderBrowserDialog { Description = Caption, SelectedPath = InitialFolder ?? "" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedFolder = new OpenDialogItem(dialog.SelectedPath);
            }
            return true;
        }
    }

    /// <summary>A chosen folder or file.</summary>
    public class OpenDialogItem
    {
        public OpenDialogItem(string path) { Path = path; }

        public string Path { get; }
    }
}
