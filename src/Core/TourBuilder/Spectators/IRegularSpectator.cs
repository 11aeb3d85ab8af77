/*
 * Extends ISpectator with a readable position, smooth movement to a point and rotation by an
 * amount.
 */
using UnityEngine;

namespace Core.TourBuilder.Spectators
{
    public interface IRegularSpectator : ISpectator
    {
        Vector3 Position { get; }
        void MoveSmoothlyTo(Vector3 to);
        void Rotate(Vector2 amount);
    }
}
