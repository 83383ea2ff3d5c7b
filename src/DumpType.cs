namespace AppV_Manage
{
    /// <summary>
    /// Named debug levels for MainWindow.DumpToTextLog: a message is written when its level is at
    /// or below the configured debug log level.
    /// </summary>
    public static class DumpType
    {
        public const int ErrorsOnly = 1;
        public const int RowContents = 9;
    }

    /// <summary>
    /// Named debug levels for MainWindow.DumpToTextLog used by the launch code.
    /// </summary>
    public static class db_EventLevel
    {
        public const int ERROR_IN_HANDLER = 1;
        public const int LOGOUT_PSCMDSTR = 8;
        public const int LOGOUT_PS_RESULTS = 8;
        public const int APPV_FILE_TRACKING = 9;
    }
}
