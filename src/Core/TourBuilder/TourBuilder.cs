/*
 * Assembles a tour object step by step: point navigation, a mesh built from downloaded meshes, a
 * material controller with the default strategy, and a regular spectator placed at the start
 * point. The result is returned with its bounds and assets.
 */
using System;
using System.Linq;
using System.Threading;
using Core.TourBuilder.Spectators;
using Core.Utils;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace Core.TourBuilder
{
    public static class TourBuilder
    {
        public static async UniTask<ITourObject> Build(ITourDetailsProvider details, ITourAssetsProvider assets,
            ITourEnvironment env)
        {
            var tour = new TourObject(env.CreateGameObject("Attachables").transform);
            // Each Yield lets a frame pass, so the construction is spread over several frames.
            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);
            var tourPointController = new TourPointController(details.Points, details.StartPointId);
            tour.PointController = tourPointController;

            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);
            var tourMesh = new TourMesh(env.CreateGameObject("TourMesh"));
            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);
            // This is the only wait on outside work; the other awaits just yield a frame.
            var meshes = await assets.GetMeshesAsync();
            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);
            tourMesh.Build(meshes);
            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);


            // The controller gathers renderers when it is constructed, so it is created only after
            // the mesh has been built.
            tour.MaterialController = new MaterialController(tourMesh.GetRoot(), tourMesh.Fakes.ToArray());
            tour.DefaultStrategy = new DefaultStrategy(1.5f);
            tour.RegularSpectator = new SimpleRegularSpectator(env.CreateGameObject("RegularSpectator").transform);
            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);
            tour.RegularSpectator.Attach(tour.AttachablesContainer);
            // Places the spectator at the point the controller above selected, with the rotation
            // taken from the details.
            tour.RegularSpectator.Set(tourPointController.CurrentPoint.Value.Position, details.InitialRotation);
            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);
            // Applies the default strategy to the renderers the controller gathered.
            tour.MaterialController.AddStrategy(tour.DefaultStrategy);

            tour.Boundaries = tourMesh.Aabb;
            tour.Assets = assets;

            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate, CancellationToken.None);
            return tour;
        }
    }
}
