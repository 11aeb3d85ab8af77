// Stand-ins for UnityEngine's XR, event system and attribute namespaces (the engine can't be had here):
// no XR device exists, so tracking positions are zero and loading a device only records its name.
using System;

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, Head }

    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static string loadedDeviceName { get; private set; } = "";
        /// <summary>
        /// The name changes at once here, whereas Unity loads the device at the start of the next
        /// frame.
        /// </summary>
        public static void LoadDeviceByName(string deviceName) => loadedDeviceName = deviceName;

        internal static void Clear()
        {
            enabled = false;
            loadedDeviceName = "";
        }
    }

    public static class XRDevice
    {
        /// <summary>
        /// This does nothing here, while in Unity it stops the headset from driving this camera's
        /// transform.
        /// </summary>
        public static void DisableAutoXRCameraTracking(Camera camera, bool disabled) { }
    }

    public static class InputTracking
    {
        public static bool disablePositionalTracking { get; set; }
        public static Vector3 GetLocalPosition(XRNode node) => Vector3.zero;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        private void OnEnable() => current = this;
        private void OnDisable() { if (current == this) current = null; }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public class StandaloneInputModule : BaseInputModule { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) { if (!condition) throw new Exception("Assertion failed"); }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { }
}
