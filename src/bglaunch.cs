namespace AppV_Manage
{
    /// <summary>
    /// What the launcher worker starts: the command, its arguments, the working folder and
    /// whether it must run elevated.
    /// </summary>
    public class bglaunch
    {
        public string Cmd;
        public string Args;
        public string WorkingDirectory;
        public bool RequiresElevation;

        public bglaunch(string cmd, string args, string workingdirectory, bool requireselevation)
        {
            Cmd = cmd;
            Args = args;
            WorkingDirectory = workingdirectory;
            RequiresElevation = requireselevation;
        }
    }
}
