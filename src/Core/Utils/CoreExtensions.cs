using UnityEngine;

namespace Core.Utils
{
    public static class CoreExtensions
    {
        /// <summary>
        /// Reparents child and snaps it to the parent's origin with identity local rotation.
        /// </summary>
        public static void Attach(Transform child, Transform parent)
        {
            child.parent = parent;
            child.localPosition = Vector3.zero;
            child.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Pure rotation matrix with zero translation and unit scale.
        /// </summary>
        public static Matrix4x4 QuaternionToMatrix(Quaternion q)
        {
            return Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        }
    }
}
