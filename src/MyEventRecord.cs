using System;
using System.Diagnostics.Eventing.Reader;

namespace AppV_Manage
{
    /// <summary>
    /// One event log row for the event grids. Everything is copied out of the EventRecord when
    /// the row is made, so the grid never goes back to the log. The blank row stands in for an
    /// empty log.
    /// </summary>
    public class MyEventRecord
    {
        public DateTime DateTimeCreated { get; set; }
        public string LevelDisplayName { get; set; }
        public int Id { get; set; }
        public string ProviderName { get; set; }
        public string Message { get; set; }
        public int ProcessId { get; set; }
        public string LogName { get; set; }

        public MyEventRecord()
        {
            DateTimeCreated = DateTime.MinValue;
            LevelDisplayName = "";
            ProviderName = "";
            Message = "";
            ProcessId = -1;
            LogName = "";
        }

        /// <summary>
        /// When the provider's formatter is not available, the level name comes from the level
        /// number and the message from the raw property values, as in the Application log reader
        /// of DebugApp_Results. A missing process id is stored as -1.
        /// </summary>
        public MyEventRecord(EventRecord er) : this()
        {
            if (er.TimeCreated != null)
                DateTimeCreated = (DateTime)er.TimeCreated;
            Id = er.Id;
            ProviderName = er.ProviderName;
            LogName = er.LogName;
            if (er.ProcessId != null)
                ProcessId = (int)er.ProcessId;
            try
            {
                LevelDisplayName = er.LevelDisplayName;
            }
            catch { }
            if (LevelDisplayName == null || LevelDisplayName.Length == 0)
                LevelDisplayName = LevelName(er.Level);
            try
            {
                Message = er.FormatDescription();
            }
            catch { }
            if (Message == null || Message.Length == 0)
            {
                Message = "Formatter not available. Details:";
                foreach (EventProperty pro in er.Properties)
                {
                    Message = Message + pro.Value + "  ";
                }
            }
        }

        /// <summary>
        /// Levels 1 to 4 map to names; any other level gives an empty name.
        /// </summary>
        public static string LevelName(byte? level)
        {
            switch (level)
            {
                case 1: return "Critical";
                case 2: return "Error";
                case 3: return "Warning";
                case 4: return "Information";
                default: return "";
            }
        }
    }
}
