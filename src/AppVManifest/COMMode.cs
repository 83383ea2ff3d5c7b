/*
 * Four COM modes, numbered zero to three, with Default as zero, the value an unset field holds.
 */
namespace AppV_Manage.AppVManifest
{
    public enum COMMode
    {
        Default = 0,
        Integrated,
        Isolated,
        Off
    }

}
