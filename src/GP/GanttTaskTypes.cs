/*
 * Four task kinds; an unset value is VirtualEnvironment, since None is three.
 */
namespace AppV_Manage.GP
{
    public enum GanttTaskTypes
    {
        VirtualEnvironment = 0,
        VirtualProcess,
        RegularProcess,
        None
    }
}
