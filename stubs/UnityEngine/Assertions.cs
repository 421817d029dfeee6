// Stand-in for the Unity engine's assertions (UnityEngine.Assertions): a failed assertion is logged as an Assert.
namespace UnityEngine.Assertions
{
    /// <summary>
    /// These calls always run here; in Unity they are compiled out of builds without
    /// UNITY_ASSERTIONS.
    /// </summary>
    public static class Assert
    {
        static void Fail(string what, string message) => Debug.Write(LogType.Assert, "Assertion failure. " + what + (message != null ? "\n" + message : ""));
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (!(value is Object o ? o == null : value == null)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value, string message = null) { if (value is Object o ? o == null : value == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (Equals(expected, actual)) Fail("Values are equal: " + expected, message); }
    }
}
