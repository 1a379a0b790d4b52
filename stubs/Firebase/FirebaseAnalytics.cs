// Stand-in for Firebase Analytics (Firebase is not here): events are recorded in the host log and printed.
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public sealed class Parameter
    {
        readonly string text;
        public Parameter(string parameterName, string parameterValue) => text = parameterName + "=" + parameterValue;
        /// <summary>
        /// The stub has no long constructor, unlike Firebase's Parameter, so long and int values
        /// bind to this double overload.
        /// </summary>
        public Parameter(string parameterName, double parameterValue) => text = parameterName + "=" + parameterValue.ToString(CultureInfo.InvariantCulture);
        public override string ToString() => text;
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) => LogEvent(name, new Parameter[0]);

        public static void LogEvent(string name, string parameterName, string parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));

        public static void LogEvent(string name, params Parameter[] parameters) =>
            HostLog.Write("[FirebaseAnalytics] " + name + " {" + string.Join(", ", parameters.Select(p => p.ToString())) + "}");
    }
}
