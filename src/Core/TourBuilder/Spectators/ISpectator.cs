/*
 * Declares a readable rotation, setting position and rotation together, attaching a transform, and
 * destruction.
 */
using UnityEngine;

namespace Core.TourBuilder.Spectators
{
    public interface ISpectator
    {
        Quaternion Rotation { get; }
        void Set(Vector3 position, Quaternion rotation);
        void Attach(Transform tr);
        void Destroy();
    }
}
