using UnityEngine;

namespace Core.Utils
{
    public static class CoreExtensions
    {
        /// <summary>
        /// Reparents child and snaps it to the parent's origin with identity local rotation.
        /// </summary>
        public static void Attach(this Transform child, Transform parent)
        {
            child.parent = parent;
            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Pure rotation matrix with zero translation and unit scale.
        /// </summary>
        public static Matrix4x4 QuaternionToMatrix(this Quaternion q)
        {
            return Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        }

        /// <summary>
        /// Stops the camera from drawing the layers in the mask.
        /// </summary>
        public static void LayerCullingHide(this Camera camera, LayerMask mask)
        {
            camera.cullingMask &= ~mask.value;
        }

        /// <summary>
        /// Lets the camera draw the layers in the mask.
        /// </summary>
        public static void LayerCullingShow(this Camera camera, LayerMask mask)
        {
            camera.cullingMask |= mask.value;
        }
    }
}
