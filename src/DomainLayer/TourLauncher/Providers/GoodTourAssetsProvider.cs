/*
 * Supplies tour meshes and per-point textures. Mesh requests are handed to a
 * MobileSimpleTourAssetsProvider built from the same tour and accessor, while textures are loaded
 * here through the asset accessor. Each point has six textures, either one mono set or separate
 * left and right eye sets, and their paths are built from the tour's base URL and target
 * resolution. Each texture set is looked up in its own dictionary keyed by point id before any
 * loading starts, and Dispose empties all three dictionaries.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.SimpleAssetAccessor;
using UniRx.Async;
using UnityEngine;

namespace DomainLayer.TourLauncher.Providers
{
	public class GoodTourAssetsProvider : ITourAssetsProvider, IBinocularModuleAssetsProvider, IDollhouseModuleAssetsProvider
	{
		private MobileSimpleTourAssetsProvider simple;
		private ISimpleAssetAccessor accessor;
		private Tour tour;

		/// <summary>
		/// Copied from the tour at construction and used as a path segment in every texture URL.
		/// </summary>
		public readonly int TargetResolution;

		private Dictionary<int, Texture2D[]> pointTextures;
		private Dictionary<int, Texture2D[]> leftEyePointTextures;
		private Dictionary<int, Texture2D[]> rightEyePointTextures;

		public GoodTourAssetsProvider(Tour tour, ISimpleAssetAccessor accessor)
		{
			simple = new MobileSimpleTourAssetsProvider(tour, accessor);
			this.accessor = accessor;
			this.tour = tour;

			TargetResolution = tour.TargetResolution_Int;

			pointTextures = new Dictionary<int, Texture2D[]>();
			leftEyePointTextures = new Dictionary<int, Texture2D[]>();
			rightEyePointTextures = new Dictionary<int, Texture2D[]>();
		}

		public UniTask<Mesh[]> GetMeshes()
		{
			return simple.GetMeshesAsync();
		}

		public UniTask<Texture2D[]> GetMeshesTextures(string[] meshNames)
		{
			return simple.GetMeshesTextures(meshNames);
		}

		/// <summary>
		/// Yields six paths; with base URL "base/", resolution 2048 and point 7 they run from
		/// "base/2048/7-0.jpg" to "base/2048/7-5.jpg".
		/// </summary>
		private static IEnumerable<string> GetTexturesPaths(string footageUrl, int resolution, int pointId)
		{
			for (var i = 0; i < 6; i++)
			{
				yield return string.Format("{0}{1}/{2}-{3}.jpg", footageUrl, resolution, pointId, i);
			}
		}

		public UniTask<Mesh[]> GetMeshesAsync()
		{
			return simple.GetMeshesAsync();
		}

		private delegate IEnumerable<string> GetPathsDelegate();

		/// <summary>
		/// Loads the mono set one texture at a time, yielding a frame before each request; the
		/// first failed request throws and the textures gathered so far are dropped.
		/// </summary>
		public async UniTask<Texture2D[]> GetTexturesForPoint(int pointId)
		{
			if (pointTextures.ContainsKey(pointId)) return pointTextures[pointId];

			var paths = GetTexturesPaths(tour.data.baseurl, TargetResolution, pointId);
			var textures = new List<Texture2D>();
			await UniTask.Yield();
			foreach (var path in paths)
			{
				await UniTask.Yield();
				var success = await accessor.GetAsset<Texture2D>(path, SimplePriority.Normal);

				if (!success.Success) throw new Exception("textures error");
				textures.Add(success.Asset);
			}

			return textures.ToArray();
		}
	
		public async UniTask<Texture2D[]> GetTexturesForPointLeftEye(int pointId)
		{
			return await GetTexturesForEye(true, pointId);
		}
		
		public async UniTask<Texture2D[]> GetTexturesForPointRightEye(int pointId)
		{
			return await GetTexturesForEye(false, pointId);
		}

		/// <summary>
		/// Same six-path pattern with an eye folder added, e.g. "base/2048/left/7-3.jpg".
		/// </summary>
		private static IEnumerable<string> GetBinocularTexturesPaths(string footageUrl, int resolution, int pointId, string eye)
		{
			for (var i = 0; i < 6; i++)
			{
				yield return string.Format("{0}{1}/{2}/{3}-{4}.jpg", footageUrl, resolution, eye, pointId, i);
			}
		}
		
		/// <summary>
		/// The path delegate is invoked only inside GetTextures, after the cache check, so no paths
		/// are built for a cached point.
		/// </summary>
		private async UniTask<Texture2D[]> GetTexturesForEye(bool isLeft, int pointId)
		{
			return await GetTextures(pointId, 
				() => GetBinocularTexturesPaths(tour.data.baseurl, TargetResolution, pointId, isLeft ? "left" : "right"),
				isLeft ? leftEyePointTextures : rightEyePointTextures);
		}
		
		/// <summary>
		/// Shared loader for the eye sets: it returns the cached array when present, otherwise
		/// fetches each path in order and throws on the first failure.
		/// </summary>
		private async UniTask<Texture2D[]> GetTextures(int pointId, GetPathsDelegate paths, Dictionary<int, Texture2D[]> texturesContainer)
		{
			if (texturesContainer.ContainsKey(pointId)) return texturesContainer[pointId];

			await UniTask.Yield();
			var textures = new List<Texture2D>();
			await UniTask.Yield();
			foreach (var path in paths())
			{
				await UniTask.Yield();
				var success = await accessor.GetAsset<Texture2D>(path, SimplePriority.Normal);

				if (!success.Success) throw new Exception("textures error");
				textures.Add(success.Asset);
			}

			return textures.ToArray();
		}

		public void Dispose()
		{
			pointTextures.Clear();
			leftEyePointTextures.Clear();
			rightEyePointTextures.Clear();
		}

		public UniTask<Texture2D[]> GetMeshesTexturesAsync(string[] meshNames)
		{
			return simple.GetMeshesTexturesAsync(meshNames);
		}
	}
}
