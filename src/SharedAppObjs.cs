namespace EVTARIX.ZTool
{
  /// <summary>
  /// Objects that are shared among the execution of the application.  
  /// </summary>
  public class SharedAppObjs
  {
    /// <summary>
    /// Titles of messages and program name
    /// </summary>
    public const string ProgramNameStr = "ZTool";

    // Module name used for logging activity
    private const string moduleName = "SharedAppObjs";

  }
}
