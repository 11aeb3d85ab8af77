/*
 * Loads textures for the named meshes asynchronously, as one array.
 */
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public interface IDollhouseModuleAssetsProvider
    {
        UniTask<Texture2D[]> GetMeshesTexturesAsync(string[] meshNames);
    }
}
