// Stand-in for the AppsFlyer attribution SDK (AppsFlyer is not here): the calls are recorded in the host log and printed.
using UnityEngine;

public static class AppsFlyer
{
    public static void init(string devKey) => HostLog.Write("[AppsFlyer] init " + devKey);
    public static void setAppID(string appID) => HostLog.Write("[AppsFlyer] setAppID " + appID);
    public static void loadConversionData(string callbackObject) => HostLog.Write("[AppsFlyer] loadConversionData " + callbackObject);
    public static void getConversionData() => HostLog.Write("[AppsFlyer] getConversionData");
}
