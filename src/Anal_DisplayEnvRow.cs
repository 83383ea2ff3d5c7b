/*
 * Wraps one environment variable change for display, copying its name and value and labelling it
 * INCLUDE when isInclude is set and DELETE otherwise.
 */
using AppV_Manage;
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    public class Anal_DisplayEnvRow
    {
		public string type { get; set; }
        public string name { get; set; }
        public string value { get; set; }

        public Anal_DisplayEnvRow(EnvironmentVariableChange env)
        {
            if (env.isInclude) type = "INCLUDE"; else type = "DELETE";
            name = env.name;
            value = env.value;
        }
    }
}
