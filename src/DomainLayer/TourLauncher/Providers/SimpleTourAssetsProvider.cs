/*
 * Loads a tour's OBJ model through the asset accessor, turns it into Unity meshes, and later
 * resolves textures for those meshes from the tour's MTL file. GetMeshes and GetMeshesAsync run
 * the same loader, and the loader and GetMeshesTextures share the MeshNameToMaterialName map. A
 * texture lookup chains mesh name, material name, texture file name and a URL under the tour's
 * base address. When a lookup step finds nothing, the result is an empty path, and a failed
 * texture load becomes a black texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Utils.ModelImport;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.SimpleAssetAccessor;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Object = System.Object;

namespace DomainLayer.TourLauncher.Providers
{
    /// <summary>
    ///     Провайдер, использующий ISimpleAssetAccessor для получения моделей и текстур 
    ///     при перещении по турам.
    /// </summary>
    public class SimpleTourAssetsProvider : ITourAssetsProvider
    {
        private Tour tour;
        private ISimpleAssetAccessor accessor;

        /// <summary>
        /// Filled by GetMeshesAsyncNewWay and read by GetMeshesTextures, so meshes must be loaded
        /// before textures are requested for them. Each load of the meshes maps them afresh.
        /// </summary>
        public readonly Dictionary<string, string> MeshNameToMaterialName;

        private string meshName;

        public SimpleTourAssetsProvider(Tour tour, ISimpleAssetAccessor accessor)
        {
            this.tour = tour;
            this.accessor = accessor;
            MeshNameToMaterialName = new Dictionary<string, string>();
        }

        public async UniTask<Mesh[]> GetMeshes()
        {
            return await GetMeshesAsyncNewWay();
        }

        public async UniTask<Texture> GetTextureForPoint(int pointId)
        {
            throw new NotImplementedException();
        }

        private async UniTask<Mesh[]> GetMeshesAsyncNewWay()
        {
            // The model is fetched as text at Normal priority and split on '\n', so a '\r' from
            // Windows line endings stays at the end of each line.
            var accessResult = await accessor.GetAsset<string>(tour.data.Model, SimplePriority.Normal);
            var objFileContent = accessResult.Asset;
            var lines = objFileContent.Split('\n');
            var tuple = await ObjParser.ParseObjectsAsync(lines);
            var objectsDataBuffers = tuple.Item1;
            var vertexDataBuffer = tuple.Item2;
            
            var artificialKeyCounter = 888;
            MeshNameToMaterialName.Clear();
            foreach (var objectsDataBuffer in objectsDataBuffers)
            {
                // A repeated group name cannot be added twice, so later duplicates go under
                // numeric keys counted up from the starting value: with groups A, B, A the keys
                // become A, B and "888", and the second A's material is not found under "A".
                if (MeshNameToMaterialName.ContainsKey(objectsDataBuffer.ObjectGroup))
                {
                    MeshNameToMaterialName.Add(artificialKeyCounter.ToString(), objectsDataBuffer.MaterialName);
                    artificialKeyCounter++;
                }
                else
                {
                    MeshNameToMaterialName.Add(objectsDataBuffer.ObjectGroup, objectsDataBuffer.MaterialName);
                }
            }

            // Each object buffer can yield several meshes through ExecuteWithDividing; the arrays
            // are concatenated in object order. Aggregate has no seed, so a model with no objects
            // throws InvalidOperationException.
            var bakedMeshes = objectsDataBuffers
                                 .Select(o =>
                                              MeshExtractorFromObjects.ExecuteWithDividing(o, vertexDataBuffer))
                                 .Aggregate((a, b) => a.Concat(b))
                                 .ToArray();
            return bakedMeshes;
        }

        public UniTask<Mesh[]> GetMeshesAsync()
        {
            return GetMeshesAsyncNewWay();
        }
        
        public UniTask<Texture2D[]> GetTexturesForPoint(int pointId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Дает текстуры для мешей модели по их именам.
        /// </summary>
        public async UniTask<Texture2D[]> GetMeshesTextures(string[] meshNames)
        {
            // The MTL file is fetched and parsed on every call at Immediate priority; nothing from
            // it is kept between calls.
            var mtlAccessResult = await accessor.GetAsset<string>(tour.data.Mtl, SimplePriority.Immediate);
            if (!mtlAccessResult.Success)
            {
                UnityEngine.Debug.Log("Mtl не была загружена.");
                // On failure, callers get an empty array rather than one entry per requested name.
                return Array.Empty<Texture2D>();
            }
            
            var materialNameToTextureName = MyMtlImporter.GetMaterialNameToTextureNameDictionary(
                mtlAccessResult.Asset.Split('\n'));
            // Example: mesh "Door" maps to material "wood", which maps to texture "wood.jpg",
            // giving baseurl + "models/wood.jpg". A mesh name missing from the map yields an empty
            // material name.
            IEnumerable<AssetAccessResult<Texture2D>> textures = await Observable.WhenAll(meshNames
                .Select(meshName => MeshNameToMaterialName.ContainsKey(meshName) 
                            ? MeshNameToMaterialName[meshName] 
                            : string.Empty)
                .Select(meshName => string.IsNullOrWhiteSpace(meshName) ? string.Empty : meshName)
                .Select(matName => materialNameToTextureName.ContainsKey(matName) 
                            ? materialNameToTextureName[matName] 
                            : string.Empty)
                .Select(texName => string.IsNullOrEmpty(texName) ? texName : tour.data.baseurl + "models/" + texName)
                .Select(destination => 
                            accessor.GetAsset<Texture2D>(destination, SimplePriority.Immediate)));
            
            // Failed loads become Texture2D.blackTexture, so every fetched result still supplies a
            // texture.
            return textures.Select(result => result.Success ? result.Asset : Texture2D.blackTexture).ToArray();
        }


        private static IEnumerable<string> GetTexturesPaths(string footageUrl, int resolution, int pointId,
            int revision)
        {
            for (int i = 0; i < 6; i++)
                yield return $"{footageUrl}{resolution}/{pointId}-{i}.jpg?{revision}";
        }

        /// <summary>
        /// Holds no resources of its own; the accessor is not disposed here.
        /// </summary>
        public void Dispose()
        {
            return;
        }

        public UniTask<Texture2D[]> GetMeshesTexturesAsync(string[] meshNames)
        {
            throw new NotImplementedException();
        }
    }
}
