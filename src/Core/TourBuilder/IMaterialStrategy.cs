/*
 * Applies materials to the given renderers, with a MaterialController passed alongside.
 */
using UnityEngine;

namespace Core.TourBuilder
{
    public interface IMaterialStrategy
    {
        void Provide(MeshRenderer[] renderers, MaterialController matController);
    }
}
