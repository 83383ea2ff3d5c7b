namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Records which common applications the package integrates with. The popup sets the flags
    /// from the other analyzers' results; all start false.
    /// </summary>
    public class Analyze_CommonAppIntegrations
    {
        public bool Explorer;
        public bool InternetExplorer;
        public bool Office;

        public Analyze_CommonAppIntegrations()
        { }
    }
}
