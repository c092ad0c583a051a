/*
 * Holds one configuration value: the Z-Stack version the tool expects.
 */
namespace EVTARIX.ZTool
{
	public struct CfgData
	{
        public string expectedStackVersion;
	}
}
