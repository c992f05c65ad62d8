// Stand-in for Unity's Android bridge (not Unity's code): there is no Java here, so a call is only logged
// and answers the type's default; a permission asked for is taken as granted.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            CallStatic(methodName, args);
            return default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("AndroidJava " + className + "." + methodName + "(" +
                      string.Join(", ", (args ?? new object[0]).Select(a => a is string[] s ? "[" + string.Join(", ", s) + "]" : a is Array r ? a.GetType().Name.Replace("[]", "[" + r.Length + "]") : "" + a)) + ")");
        }

        public T GetStatic<T>(string fieldName)
        {
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.Android
{
    public static class Permission
    {
        public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE";
        static readonly HashSet<string> granted = new HashSet<string>();

        public static bool HasUserAuthorizedPermission(string permission)
        {
            return granted.Contains(permission);
        }

        public static void RequestUserPermission(string permission)
        {
            Debug.Log("Permission requested: " + permission);
            // The permission is granted at once, so HasUserAuthorizedPermission is true right
            // after the request; on Android the request returns before the user answers, and the
            // user may refuse.
            granted.Add(permission);
        }
    }
}
