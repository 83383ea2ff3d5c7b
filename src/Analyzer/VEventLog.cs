namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Holds one event log source registration found under the EventLog service key.
    /// </summary>
    public class VEventLog
    {
        public string name;
        public string EventMessageFile;
        public uint TypesSupported;

        public VEventLog()
        { }
    }
}
