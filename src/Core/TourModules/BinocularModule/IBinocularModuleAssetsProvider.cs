/*
 * Loads a point's textures by point id, asynchronously, separately for the left eye and the right
 * eye.
 */
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public interface IBinocularModuleAssetsProvider
    {
        UniTask<Texture2D[]> GetTexturesForPointLeftEye(int pointId);
        UniTask<Texture2D[]> GetTexturesForPointRightEye(int pointId);
    }
}
