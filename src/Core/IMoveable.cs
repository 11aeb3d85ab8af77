/*
 * Declares one Vector2 subject, inherited by ITourObject, that callers can push into and observe.
 */
using UniRx;
using UnityEngine;

namespace Core
{
    public interface IMoveable
    {
        ISubject<Vector2> RotateSpectator { get; }
    }
}
