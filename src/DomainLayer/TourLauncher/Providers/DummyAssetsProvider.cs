/*
 * Stands in for a tour asset provider by forwarding mesh and texture requests to a
 * SimpleTourAssetsProvider built from the same tour and accessor, except that the single-texture
 * request returns the bundled "map16nums" resource for every point.
 */
using System;
using Core;
using Core.Utils.ModelImport;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.SimpleAssetAccessor;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace DomainLayer.TourLauncher.Providers
{
    /// <summary>
    ///     Провайдер, имитирующий получение моделей и текстур для тура.
    /// </summary>
    public class DummyAssetsProvider : ITourAssetsProvider
    {
        /// <summary>
        /// Wrapped provider that receives the forwarded mesh and texture-array calls.
        /// </summary>
        public SimpleTourAssetsProvider ass;

        public DummyAssetsProvider(Tour tour, ISimpleAssetAccessor accessor)
        {
            ass = new SimpleTourAssetsProvider(tour, accessor);
        }

        public UniTask<Mesh[]> GetMeshes()
            => ass.GetMeshes();

        public async UniTask<Texture> GetTextureForPoint(int pointId)
        {
            // pointId is ignored; Resources.Load looks for the texture under a Resources folder
            // and returns null when it is absent.
            Texture2D tx = Resources.Load<Texture2D>("map16nums");
            return tx;
        }

        public UniTask<Mesh[]> GetMeshesAsync()
            => ass.GetMeshesAsync();

        public UniTask<Texture2D[]> GetTexturesForPoint(int pointId)
            => ass.GetTexturesForPoint(pointId);

        public UniTask<Texture2D[]> GetMeshesTextures(string[] meshNames)
            => ass.GetMeshesTextures(meshNames);

        /// <summary>
        /// Only drops the reference to the wrapped provider, without disposing it.
        /// </summary>
        public void Dispose()
            => ass = null;

        public UniTask<Texture2D[]> GetMeshesTexturesAsync(string[] meshNames)
        {
            throw new NotImplementedException();
        }
    }
}
