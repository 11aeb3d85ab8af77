/*
 * Loads a tour's 3D model, skybox faces and model textures through an ISimpleAssetAccessor, taking
 * every address from the tour's data. GetMeshesAsync downloads the OBJ text and parses it. As a
 * side effect it fills MeshNameToMaterialName from each object group's material name. The three
 * mesh-texture methods read that map, so they only resolve materials after a mesh load has run.
 * Each of them also downloads and parses the MTL text to turn material names into texture file
 * names under the tour's models folder. Skybox textures do not depend on the model: their six
 * paths come from the base URL, target resolution, point id and skybox revision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Core;
using Core.Utils.ModelImport;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.SimpleAssetAccessor;
using UniRx;
using UniRx.Async;

namespace DomainLayer.TourLauncher.Providers
{
    public class MobileSimpleTourAssetsProvider : ITourAssetsProvider
    {
        private Tour tour;
        private ISimpleAssetAccessor accessor;
        /// <summary>
        /// [Mesh.name, Mat.name]
        /// </summary>
        public readonly Dictionary<string, string> MeshNameToMaterialName;
        private string meshName;

        public MobileSimpleTourAssetsProvider(Tour tour, ISimpleAssetAccessor accessor)
        {
            this.tour = tour;
            this.accessor = accessor;

            MeshNameToMaterialName = new Dictionary<string, string>();
        }

        public UniTask<Mesh[]> GetMeshesAsync()
            => GetMeshesAsyncNewWay();

        private async UniTask<Mesh[]> GetMeshesAsyncNewWay()
        {
            // The OBJ file is fetched as plain text at normal priority from the tour's Model
            // address.
            var download = this.accessor.GetAsset<string>(this.tour.data.Model, SimplePriority.Normal);


            var file = await download;
            // A failed download ends the load with an exception carrying the accessor's message,
            // before the material map is cleared, so the previous load's map survives.
            if (!file.Success) throw new Exception("model error: " + file.Message);

            // Splitting only on '\n' leaves any '\r' from CRLF text at the end of each line for
            // the parser to deal with.
            var objects = file.Asset.Split(new[] {'\n'});

            var tuple = await ObjParser.ParseObjectsAsync(objects);
            var (objData, vertData) = tuple;

            int matCounter = 888;
            // A group name already present is stored under a numeric key counting up from
            // matCounter, so Add never throws on repeats. Its material can then only be found
            // through that numeric key. A new load maps its own groups afresh.
            MeshNameToMaterialName.Clear();
            foreach (var og in objData)
            {
                // With groups A, B, A the map gets keys A, B and 888; a fourth A would go under
                // 889.
                if (MeshNameToMaterialName.ContainsKey(og.ObjectGroup))
                {
                    MeshNameToMaterialName.Add(matCounter.ToString(), og.MaterialName);
                    matCounter++;
                }

                else
                {
                    MeshNameToMaterialName.Add(og.ObjectGroup, og.MaterialName);
                }
            }

            // Each object group becomes its own sequence of meshes built against the shared vertex
            // data; Select is lazy, so extraction runs only when Aggregate and ToArray walk it.
            var arrayOfArraysOfMeshes = objData.Select(xyi
                => MeshExtractorFromObjects.ExecuteWithDividing(xyi, vertData)
            );

            // Sequences are joined in group order; with no object groups at all, Aggregate throws
            // InvalidOperationException.
            var meshes = arrayOfArraysOfMeshes.Aggregate((a, b) => a.Concat(b));

            return meshes.ToArray();
        }

        private static IEnumerable<string> GetTexturesPaths(string footageUrl, int resolution, int pointId, int revision)
        {
            var context = "";

            for (var i = 0; i < 6; i++)
            {
                // With resolution 2048, point 7 and revision 3, face 0 becomes the base URL
                // followed by "2048/7-0.jpg?3"; the revision in the query gives a new URL whenever
                // it changes.
                yield return $"{footageUrl}{resolution}/{context}{pointId}-{i}.jpg?{revision}";
            }
        }

        /// <summary>
        /// The six faces of the point at the tour's target resolution, with its skybox revision.
        /// </summary>
        public async UniTask<Texture2D[]> GetTexturesForPoint(int pointId)
        {
            // The revision is looked up under the point id's string form.
            var revision = tour.data.skyboxes[pointId.ToString()].revision;
            var textures = new List<Texture2D>();
            // Faces are awaited one after another, so index i of the result holds face i.
            foreach (var path in GetTexturesPaths(tour.data.baseurl, tour.TargetResolution_Int, pointId, revision))
                textures.Add((await accessor.GetAsset<Texture2D>(path, SimplePriority.Normal)).Asset);
            return textures.ToArray();
        }

        public async UniTask<Texture2D[]> GetMeshesTextures(string[] meshNames)
        {
            // The MTL is requested at Immediate priority, ahead of normal-priority downloads.
            var stringMtlAccessResult = 
                await accessor.GetAsset<string>(tour.data.Mtl, SimplePriority.Immediate);

            if (!stringMtlAccessResult.Success)
            {
                Debug.Log("Mtl не была загружена.");
                // Unlike the mesh load, a missing MTL does not throw; callers get an empty array.
                return Array.Empty<Texture2D>();
            }
            
            var materialNameToTextureName = 
                MyMtlImporter.GetMaterialNameToTextureNameDictionary
                (
                    stringMtlAccessResult.Asset
                        .Split(new char[] { '\n' })
                );
            
            Debug.Log("Mtl textures Names:" + materialNameToTextureName.Count);
            foreach (var kvp in materialNameToTextureName)
                Debug.Log("Mtl textures Names:" + kvp.Value);
            
            foreach (var kvp in materialNameToTextureName)
                Debug.Log("Mtl textures Names:" + kvp.Key + " / " + kvp.Value);
            

            // Duplicates are dropped, so the result has one texture per distinct name, ordered by
            // the set's enumeration rather than by meshNames.
            var mshSet = new HashSet<string>(meshNames);
            
            var results = new List<Texture2D>();
            foreach (var meshName in mshSet)
            {
                Debug.Log(" meshName 1: " + meshName);
                var matName = MeshNameToMaterialName.ContainsKey(meshName) ? MeshNameToMaterialName[meshName] : string.Empty;
                Debug.Log(" matName 1: " + matName);
                // A whitespace-only material name is treated the same as no material.
                matName = string.IsNullOrWhiteSpace(matName) ? string.Empty : matName;
                Debug.Log(" matName 2: " + matName);
                var destination = materialNameToTextureName.ContainsKey(matName) ? materialNameToTextureName[matName] : string.Empty;
                Debug.Log(" Loading tx0: " + destination);
                // Only a resolved texture name gets the base URL and "models/" prefix; an
                // unresolved one stays empty and is still passed to the accessor.
                destination = string.IsNullOrEmpty(destination) 
                    ? destination 
                    : tour.data.baseurl + "models/" + destination;
                Debug.Log(" Loading tx: " + destination);
                var texAsset = await accessor.GetAsset<Texture2D>(destination);
                Debug.Log(" texAsset.Success: " + texAsset.Success);
                // The texture is renamed to its material name so callers can tell the results
                // apart.
                if(texAsset.Success)
                    texAsset.Asset.name = matName;
                // A failed download falls back to the shared black texture, keeping one entry per
                // distinct name.
                results.Add(texAsset.Success ? texAsset.Asset : Texture2D.blackTexture);
                // Yielding until post-late-update after each texture spreads the loading over
                // frames.
                await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);
            }
            return results.ToArray();
        }

        public async UniTask<Texture2D[]> GetMeshesTexturesAsync(string[] meshNames)
        {
            Debug.Log("meshanmes : " + meshNames);
            var stringMtlAccessResult =
                await accessor.GetAsset<string>(tour.data.Mtl, SimplePriority.Immediate);

            if (!stringMtlAccessResult.Success)
            {
                Debug.Log("Mtl не была загружена.");
                return Array.Empty<Texture2D>();
            }

            var materialNameToTextureName =
                MyMtlImporter.GetMaterialNameToTextureNameDictionary
                (
                    stringMtlAccessResult.Asset
                        .Split(new char[] { '\n' })
                );

            // All requests start together at Immediate priority and without de-duplication;
            // WhenAll returns results in source order, so index i matches meshNames[i].
            var res = await Observable.WhenAll(
                meshNames
                    .Select(name => MeshNameToMaterialName.ContainsKey(name) ? MeshNameToMaterialName[name] : string.Empty)
                    .Select(matName => materialNameToTextureName.ContainsKey(matName) ? materialNameToTextureName[matName] : string.Empty)
                    .Select(texName => string.IsNullOrEmpty(texName) ? texName : tour.data.baseurl + "models/" + texName)
                    .Select(destination => accessor.GetAsset<Texture2D>(destination, SimplePriority.Immediate)));

            // Failed requests become the shared black texture, so the array length always equals
            // meshNames.Length.
            var textures = res.Select(result => result.Success ? result.Asset : Texture2D.blackTexture)
                .ToArray();
            Debug.Log("ret: " + textures.Length);

            return textures;
        }

        public async UniTask<Dictionary<string, Texture2D>> GetMeshesTexturesDictionary(string[] meshNames)
        {
            var resArr = new Dictionary<string, Texture2D>();
            var stringMtlAccessResult = 
                await accessor.GetAsset<string>(tour.data.Mtl, SimplePriority.Immediate);

            if (!stringMtlAccessResult.Success)
            {
                Debug.Log("Mtl не была загружена.");
                return resArr;
            }
            
            var materialNameToTextureName = 
                MyMtlImporter.GetMaterialNameToTextureNameDictionary
                (
                    stringMtlAccessResult.Asset
                        .Split(new char[] { '\n' })
                );
            
            Debug.Log("Mtl textures Names:" + materialNameToTextureName.Count);
            foreach (var kvp in materialNameToTextureName)
                Debug.Log("Mtl textures Names:" + kvp.Key + " / " + kvp.Value);
            
            
            foreach (var name in meshNames)
            {
                // Here meshName holds the material name taken from the map, and matName below
                // holds the texture file name taken from the MTL.
                var meshName = MeshNameToMaterialName.ContainsKey(name) ? MeshNameToMaterialName[name] : string.Empty;
                meshName = string.IsNullOrWhiteSpace(meshName) ? string.Empty : meshName;
                var matName = materialNameToTextureName.ContainsKey(meshName) ? materialNameToTextureName[meshName] : string.Empty;
                // Names with no texture are skipped, so the dictionary can hold fewer entries than
                // meshNames.
                if (string.IsNullOrEmpty(matName))
                {
                    continue;
                }
                

                var texName = string.IsNullOrEmpty(matName) 
                    ? matName 
                    : tour.data.baseurl + "models/" + matName;
                // This call uses the accessor's overload without an explicit priority.
                var resTex = await accessor.GetAsset<Texture2D>(texName);
                if (!resTex.Success)
                {
                    continue;
                }
                
                // The texture is named after its file name here, whereas GetMeshesTextures names
                // it after the material.
                resTex.Asset.name = matName;
                Debug.Log(string.Format("Textuer added: {0} / {1} ", name, resTex.Asset.name));
                // Keys are the input mesh names; a name repeated in meshNames that resolves to a
                // texture both times makes Add throw ArgumentException.
                resArr.Add(name, resTex.Asset);
            }
            
            return resArr;
        }
        
    }

}
