// Stand-in for the Unity engine (not here): AndroidJavaObject / AndroidJavaClass, recording and printing each call as the device would receive it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public static readonly List<string> calls = new List<string>();

        static AndroidJavaObject() { EngineLoop.OnReset += () => { lock (calls) calls.Clear(); }; }

        // What the object is on the device: its class for a new object, the call that gave it otherwise.
        internal readonly string name;
        readonly string origin;

        public AndroidJavaObject(string className, params object[] args)
        {
            name = className;
            if (!(this is AndroidJavaClass)) Record("new " + className + "(" + Args(args) + ")");
        }

        AndroidJavaObject(string name, string origin) { this.name = name; this.origin = origin; }

        public override string ToString() => name;

        static string Args(object[] args) =>
            string.Join(", ", (args ?? new object[0]).Select(a => a is string s ? "\"" + s + "\"" : a == null ? "null" : a.ToString()));

        static void Record(string call)
        {
            lock (calls) calls.Add(call);
            HostLog.Write("[AndroidJava] " + call);
        }

        // Nothing but this app is installed, so the package manager finds no launch intent for any other package.
        T Answer<T>(string method, object[] args)
        {
            string call = name + "." + method + "(" + Args(args) + ")";
            Record(call);
            if (origin == "getPackageManager" && method == "getLaunchIntentForPackage" && !Equals(args[0], HostSettings.identifier)) return default;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(call, method);
            if (typeof(T) == typeof(string)) return (T)(object)call;
            return default;
        }

        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName, args);

        public void Call(string methodName, params object[] args) => Answer<object>(methodName, args);

        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName, args);

        public T GetStatic<T>(string fieldName)
        {
            string field = name + "." + fieldName;
            Record("get " + field);
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(field, fieldName);
            if (typeof(T) == typeof(string)) return (T)(object)field;
            return default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
