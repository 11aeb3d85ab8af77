/*
 * Extends ISpectator with smooth moves that report completion through a callback, plus rotation
 * around an origin, panning and zooming by amount.
 */
using System;
using Core.TourBuilder.Spectators;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public interface IDollhouseSpectator : ISpectator
    {
        void MoveSmoothlyToTarget(Action onCompleted);
        void MoveSmoothlyTo(Vector3 to, Action onCompleted);
        void RotateAroundOrigin(Vector2 amount);
        void Pan(Vector2 amount);
        void Zoom(float amount);
    }
}
