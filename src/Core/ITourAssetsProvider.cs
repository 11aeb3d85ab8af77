/*
 * Loads a tour's meshes, and a point's textures by id, asynchronously.
 */
using UniRx.Async;
using UnityEngine;

namespace Core
{
    public interface ITourAssetsProvider
    {
        UniTask<Mesh[]> GetMeshesAsync();
        UniTask<Texture2D[]> GetTexturesForPoint(int pointId);
    }
}
