// Stand-in for the Bugly crash reporting SDK (not Bugly's code): there is no Bugly service here, so
// each call is only logged.
using UnityEngine;

public static class BuglyAgent
{
    public static void InitWithAppId(string appId)
    {
        Debug.Log("BuglyAgent.InitWithAppId " + appId);
    }

    public static void EnableExceptionHandler()
    {
    }

    public static void ConfigAutoQuitApplication(bool autoQuit)
    {
    }

    public static void ReportException(string name, string message, string stackTrace)
    {
        Debug.Log("BuglyAgent.ReportException " + name + ": " + message);
    }
}
