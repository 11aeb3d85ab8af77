/*
 * Supplies a tour's points, its start point id and its initial rotation.
 */
using Core.TourBuilder;
using UnityEngine;

namespace Core
{
    public interface ITourDetailsProvider
    {
        TourPoint[] Points { get; }
        int StartPointId { get; }
        Quaternion InitialRotation { get; }
    }
}
