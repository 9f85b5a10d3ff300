// Stand-in for UnityEngine.AndroidJavaObject / AndroidJavaClass (Unity's Android Java bridge): there is no Java
// here. A returned object is named after the call that made it, and a string answer (e.g. "getId") is an id made
// from that name, so the same calls give the same answers.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>The Java class, or the call chain that produced this object.</summary>
        internal readonly string Name;
        internal AndroidJavaObject(string name) { Name = name; }

        public T Call<T>(string methodName, params object[] args) { return _Answer<T>(Name + "." + methodName, args); }

        protected static T _Answer<T>(string call, object[] args)
        {
            if (args != null) call += "(" + string.Join(",", args.Select(a => a is AndroidJavaObject o ? o.Name : Convert.ToString(a))) + ")";
            if (typeof(T) == typeof(string))
                return (T)(object)Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(call)), 0, 8).ToLowerInvariant();
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(call);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName) { return _Answer<T>(Name + "." + fieldName, null); }
        public T CallStatic<T>(string methodName, params object[] args) { return _Answer<T>(Name + "." + methodName, args); }
    }
}
