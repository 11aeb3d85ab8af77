/*
 * Resource provider that loads textures for a tour's meshes through a simple asset accessor.
 * GetMeshesTextures downloads the tour's MTL file and parses it into material-to-texture names. It
 * then follows each mesh name through MeshNameToMaterialName and that table to a path under the
 * tour's models folder, and requests all textures together. Attach and Detach only flip
 * IsAttached.
 */
using System.Linq;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Core.Utils.ModelImport;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace CoreOfBastards.Modules
{
    using Interfaces;
    using Base;
    using RenderStates;
    using DomainLayer.SimpleAssetAccessor;

    public class SimpleAssetsProvider : IResourceProvider
    {
        private ISimpleAssetAccessor accessor;
        private TourData tourData;
        /// <summary>
        /// Filled from outside and starts empty. A mesh name missing from it ends in a request for
        /// an empty destination.
        /// </summary>
        public readonly Dictionary<string, string> MeshNameToMaterialName;
        private string meshName;


        public bool IsAttached { get; private set; }


        public void ToState(RenderState state)
        {
            throw new NotImplementedException();
        }

        public void Attach()
        {
            IsAttached = true;
        }

        public void Detach()
        {
            IsAttached = false;
        }

        public IObservable<Texture2D[]> GetTexturesForPoint(int pointId)
        {
            throw new NotImplementedException();
        }

        public SimpleAssetsProvider(TourData data)
        {
            tourData = data;
            accessor = new SimpleAssetAccessorImpl();
            MeshNameToMaterialName = new Dictionary<string, string>();
        }

        public IObservable<Mesh[]> GetMeshes()
        {
            return null;
        }

        private IObservable<string> GetMtl(string path)
        {
            return UniRx.ObservableWWW.Get(path);
        }

        public async UniTask<Texture2D[]> GetMeshesTextures(string[] meshNames)
        {
            var materialNameRequest = accessor.GetAsset<string>(tourData.Mtl, SimplePriority.Immediate);
            var materialNameResult = await materialNameRequest;
            if (!materialNameResult.Success)
            {
                Debug.Log("Mtl не была загружена.");
                // Without the MTL no texture can be named, so every mesh gets the black texture
                // and the array still matches meshNames in length.
                return meshNames.Select(meshName => Texture2D.blackTexture).ToArray();
            }

            var strings = materialNameResult.Asset.Split('\n');
            var materialNameToTextureName = MyMtlImporter.GetMaterialNameToTextureNameDictionary(strings);

            // Each stage turns a miss, or a null or blank material name, into an empty string,
            // which passes through untouched. For example, mesh "wall" with material "m1" whose
            // texture is "wall.jpg" requests tourData.baseurl + "models/wall.jpg".
            var getTextureRequests = meshNames
                .Select(meshName => MeshNameToMaterialName.ContainsKey(meshName) ? MeshNameToMaterialName[meshName] : string.Empty)
                .Select(matName => string.IsNullOrWhiteSpace(matName) ? string.Empty : matName)
                .Select(matName => materialNameToTextureName.ContainsKey(matName) ? materialNameToTextureName[matName] : string.Empty)
                .Select(texName => string.IsNullOrEmpty(texName) ? texName : tourData.baseurl + "models/" + texName)
                .Select(destination => accessor.GetAsset<Texture2D>(destination, SimplePriority.Immediate));

            // WhenAll waits for every request and keeps input order, so texture i belongs to
            // meshNames[i]. Any unsuccessful result becomes the black texture.
            var texturesResult = await UniRx.Observable.WhenAll(getTextureRequests);
            return texturesResult
                .Select(result => result.Success ? result.Asset : Texture2D.blackTexture)
                .ToArray();
        }

        private static IEnumerable<string> GetTexturesPaths(
            string footageUrl,
            int resolution,
            int pointId,
            int revision)
        {
            for (var i = 0; i < 6; i++)
            {
                // Yields six paths lazily. For example, footageUrl "f/", resolution 1024, point 7
                // and revision 3 give "f/1024/7-0.jpg?3" through "f/1024/7-5.jpg?3".
                yield return $"{footageUrl}{resolution}/{pointId}-{i}.jpg?{revision}";
            }
        }
    }
}
