// Stand-in for the Tapstream attribution SDK (Tapstream is not here): the calls are recorded in the host log and printed.
using UnityEngine;

namespace Tapstream
{
    public class Config { }

    public static class Tapstream
    {
        public static void Create(string accountName, string developerSecret, Config config) => HostLog.Write("[Tapstream] Create " + accountName);
    }
}
