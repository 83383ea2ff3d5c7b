/*
 * Holds one integer role setting per main-window tab and derives from it the flags the window uses
 * to hide a tab or lock it for viewing. Each tab has a setter and getter for the raw number, which
 * is the value saved and loaded. The flags are computed on every read, so a later Set call takes
 * effect at once, with no refresh step.
 */
namespace AppV_Manage
{
    /// <summary>
    /// The role setting of each main-window tab, held as the RoleTabFeatureSetting value stored
    /// for it in the tool's configuration key (read and written as DWORDs by the main window).
    /// A tab is hidden when its value is Hidden and view only when it is anything but Edit. Every
    /// tab starts as Edit.
    /// </summary>
    public class RoleTabFeatures
    {
        /// <summary>
        /// Stored as plain ints, so a setter accepts any number, not only a defined
        /// RoleTabFeatureSetting value, and does no range check.
        /// </summary>
        private int _Pub = (int)RoleTabFeatureSetting.Edit;
        private int _ClientPkg = (int)RoleTabFeatureSetting.Edit;
        private int _ConGroup = (int)RoleTabFeatureSetting.Edit;
        private int _DebugPkg = (int)RoleTabFeatureSetting.Edit;
        private int _ClientCfg = (int)RoleTabFeatureSetting.Edit;
        private int _PowerShell = (int)RoleTabFeatureSetting.Edit;
        private int _Events = (int)RoleTabFeatureSetting.Edit;
        private int _DebugEvents = (int)RoleTabFeatureSetting.Edit;
        private int _ToolConfig = (int)RoleTabFeatureSetting.Edit;

        /// <summary>
        /// GetPub returns exactly what SetPub stored, so a value read from the configuration and
        /// written back stays unchanged.
        /// </summary>
        public void SetPub(int setting) { _Pub = setting; }
        public int GetPub() { return _Pub; }
        public bool HidePub { get { return _Pub == (int)RoleTabFeatureSetting.Hidden; } }
        /// <summary>
        /// A number that matches no setting is neither Hidden nor Edit, so HidePub is false and
        /// ViewOnlyPub is true: the tab shows but cannot be edited.
        /// </summary>
        public bool ViewOnlyPub { get { return _Pub != (int)RoleTabFeatureSetting.Edit; } }

        public void SetClientPkg(int setting) { _ClientPkg = setting; }
        public int GetClientPkg() { return _ClientPkg; }
        /// <summary>
        /// Only a Hide flag is derived for this tab, as for DebugPkg, ClientCfg and ToolConfig, so
        /// any value other than Hidden leaves HideClientPkg false.
        /// </summary>
        public bool HideClientPkg { get { return _ClientPkg == (int)RoleTabFeatureSetting.Hidden; } }

        public void SetConGroup(int setting) { _ConGroup = setting; }
        public int GetConGroup() { return _ConGroup; }
        public bool HideConGroup { get { return _ConGroup == (int)RoleTabFeatureSetting.Hidden; } }
        public bool ViewOnlyConGroup { get { return _ConGroup != (int)RoleTabFeatureSetting.Edit; } }

        public void SetDebugPkg(int setting) { _DebugPkg = setting; }
        public int GetDebugPkg() { return _DebugPkg; }
        public bool HideDebugPkg { get { return _DebugPkg == (int)RoleTabFeatureSetting.Hidden; } }

        public void SetClientCfg(int setting) { _ClientCfg = setting; }
        public int GetClientCfg() { return _ClientCfg; }
        public bool HideClientCfg { get { return _ClientCfg == (int)RoleTabFeatureSetting.Hidden; } }

        public void SetPowerShell(int setting) { _PowerShell = setting; }
        public int GetPowerShell() { return _PowerShell; }
        public bool HidePowerShell { get { return _PowerShell == (int)RoleTabFeatureSetting.Hidden; } }
        public bool ViewOnlyPowerShell { get { return _PowerShell != (int)RoleTabFeatureSetting.Edit; } }

        public void SetEvents(int setting) { _Events = setting; }
        public int GetEvents() { return _Events; }
        public bool HideEvents { get { return _Events == (int)RoleTabFeatureSetting.Hidden; } }
        public bool ViewOnlyEvents { get { return _Events != (int)RoleTabFeatureSetting.Edit; } }

        public void SetDebugEvents(int setting) { _DebugEvents = setting; }
        public int GetDebugEvents() { return _DebugEvents; }
        public bool HideDebugEvents { get { return _DebugEvents == (int)RoleTabFeatureSetting.Hidden; } }
        public bool ViewOnlyDebugEvents { get { return _DebugEvents != (int)RoleTabFeatureSetting.Edit; } }

        public void SetToolConfig(int setting) { _ToolConfig = setting; }
        public int GetToolConfig() { return _ToolConfig; }
        /// <summary>
        /// Only Hidden hides the tool configuration tab; Edit and every other stored value leave it
        /// shown.
        /// </summary>
        public bool HideToolConfig { get { return _ToolConfig == (int)RoleTabFeatureSetting.Hidden; } }
    }
}
