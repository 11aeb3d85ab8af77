/*
 * Joins module storage keyed by type, the current point and a stream of points, zoom and raw-point
 * subjects, a material controller, the regular spectator and a container for attachables. It adds
 * Run, Dispose from IDisposable and IMoveable's rotation subject.
 */
using System;
using Core.TourBuilder;
using Core.TourBuilder.Spectators;
using UniRx;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// A running tour as modules, mappers, installers and the launcher see it.
    /// </summary>
    public interface ITourObject : IMoveable, IDisposable
    {
        T AddModule<T>(T instance);
        T GetModule<T>();
        IObservable<TourPoint> Point { get; }
        ISubject<float> Zoom { get; }
        ISubject<Vector3> RawPoint { get; }
        TourPoint CurrentTourPoint { get; }
        MaterialController MaterialController { get; }
        IRegularSpectator RegularSpectator { get; }
        Transform AttachablesContainer { get; }
        void AttachToSpectator(Transform t);
        Aabb GetMeshBoundaries();
        void Run();
    }
}
