namespace EVTARIX.ZTool
{
	/// <summary>
	/// Stores the configuration data written to the .config file.
	/// </summary>
	public class ConfigData
	{
        public CfgData cfgData = new CfgData();

        public ConfigData()
        {
            // Only stackVersion is set, so a stack version check has a non-null value to search
            // for before anything else is loaded.
            cfgData.expectedStackVersion = "0.0.0";
        }
	}
}
