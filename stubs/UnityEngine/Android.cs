// Stand-in for the Unity engine's Android bridge: there is no Java side here, so every call answers nothing;
// static calls are recorded (class, method, arguments) for a test to read.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

#pragma warning disable CS8981
    public struct jvalue { public IntPtr l; }

    public class AndroidJavaObject : IDisposable
    {
        public static readonly System.Collections.Generic.List<(string cls, string method, object[] args)> StaticCalls = new();
        readonly string cls;
        /// <summary>
        /// The arguments are ignored here; Unity passes them to the Java constructor.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { cls = className; }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public void CallStatic(string methodName, params object[] args) => StaticCalls.Add((cls, methodName, args));
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public T GetStatic<T>(string fieldName) => default;
        public IntPtr GetRawClass() => IntPtr.Zero;
        public IntPtr GetRawObject() => IntPtr.Zero;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNI
    {
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => IntPtr.Zero;
    }

    public static class AndroidJNIHelper
    {
        public static jvalue[] CreateJNIArgArray(object[] args) => new jvalue[args?.Length ?? 0];
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) => IntPtr.Zero;
    }
}
