/*
 * Reads the values of a ShellNew registry key into strings and formats the non-empty ones as
 * labelled lines for display. Every setting starts as "" and NullFile is kept only as a presence
 * flag.
 */
namespace AppV_Manage.Analyzer
{
    public class DisplayAnalyzedShellNew
    {
        string ItemName = "";
        string Command = "";
        private bool HasNullFileSetting = false;
        string IconFile = "";
        string MenuText = "";
        string FileName = "";
        string Handler = "";
        string Data = "";

        /// <summary>
        /// Lines come out in a fixed order, MenuText, ItemName, Handler, Data, Icon, FileName,
        /// NullFile, Command, with empty settings left out and the last newline trimmed, so a key
        /// with none of these values gives "".
        /// </summary>
        public string DisplayShellNew
        {
            get
            {
                string display = "";
                if (MenuText.Length > 0)
                {
                    display += "MenuText: " + MenuText + "\n";
                }
                if (ItemName.Length > 0)
                {
                    display += "ItemName (file to copy): " + ItemName + "\n";
                }
                if (Handler.Length > 0)
                {
                    display += "Handler (COM to create file): " + Handler + "\n";
                }
                if (Data.Length > 0)
                {
                    display += "Data (to stuff in file): " + Data + "\n";
                }
                if (IconFile.Length > 0)
                {
                    display += "Icon: " + IconFile + "\n";
                }
                if (FileName.Length > 0)
                {
                    display += "FileName (new filename): " + FileName + "\n";
                }
                if (HasNullFileSetting)
                {
                    display += "NullFile: Is Specified" + "\n";
                }
                if (Command.Length > 0)
                {
                    display += "Command (to run against file):" + Command + "\n";
                }
                return display.TrimEnd('\n');
            }
        }

        public DisplayAnalyzedShellNew(RKey shellnewkey)
        {
            // A key without values leaves every setting at its default, and the display comes out
            // empty.
            if (shellnewkey.ChildValues != null)
            {
                RValue ItemNamevalue = shellnewkey.FindValueName("ItemName");
                if (ItemNamevalue != null)
                {
                    ItemName = ItemNamevalue.GetAsString();
                }
                // Only the presence of NullFile matters; its data is never read.
                if (shellnewkey.FindValueName("NullFile") != null)
                {
                    HasNullFileSetting = true;
                }
                RValue Commandvalue = shellnewkey.FindValueName("Command");
                if (Commandvalue != null)
                {
                    Command = Commandvalue.GetAsString();
                }
                RValue IconFilevalue = shellnewkey.FindValueName("IconFile");
                if (IconFilevalue != null)
                {
                    IconFile = IconFilevalue.GetAsString();
                }
                RValue MenuTextValue = shellnewkey.FindValueName("MenuText");
                if (MenuTextValue != null)
                {
                    MenuText = MenuTextValue.GetAsString();
                }
                RValue FileNameValue = shellnewkey.FindValueName("FileName");
                if (FileNameValue != null)
                {
                    FileName = FileNameValue.GetAsString();
                }
                RValue HandlerValue = shellnewkey.FindValueName("Handler");
                if (HandlerValue != null)
                {
                    Handler = HandlerValue.GetAsString();
                }
                RValue DataValue = shellnewkey.FindValueName("Data");
                if (DataValue != null)
                {
                    Data = DataValue.GetAsString();
                }
            }
        }
    }
}
