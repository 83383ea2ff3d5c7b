namespace AppV_Manage
{
}
