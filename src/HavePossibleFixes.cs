namespace AppV_Manage
{
    /// <summary>
    /// One flag per section of the fix script; the analysis sets a flag when it finds something
    /// that section can fix.
    /// </summary>
    public class HavePossibleFixes
    {
        public bool HavePossibleShortcutFix;
        public bool HavePossibleApplicationCapabilitiesFix;
        public bool HavePossibleAppPathFix;
        public bool HavePossibleEnvFix;
        public bool HavePossiblePoliciesFix;
        public bool HavePossibleInstallerCacheFix;
        public bool HavePossibleServiceAccountsFix;
        public bool HavePossibleDotNetFix;

        public bool AreThereAny()
        {
            return HavePossibleShortcutFix || HavePossibleApplicationCapabilitiesFix || HavePossibleAppPathFix ||
                HavePossibleEnvFix || HavePossiblePoliciesFix || HavePossibleInstallerCacheFix ||
                HavePossibleServiceAccountsFix || HavePossibleDotNetFix;
        }
    }
}
