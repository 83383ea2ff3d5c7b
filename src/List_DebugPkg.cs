namespace AppV_Manage
{
    // -------------------------------------------------------
    // Held by the main window for the Debug tab. The debug package list itself is built from the
    // client packages while they are read (_TDebugPkgCollection), so this class has no data part.
    public class List_DebugPkg
    {
    }
}
