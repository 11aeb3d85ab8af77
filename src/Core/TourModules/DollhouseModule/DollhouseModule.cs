/*
 * Switches the tour between walking view and dollhouse view. Requests arrive through subjects and
 * the tour's streams, and IsInDollhouse and onTransaction gate them so each action runs only in
 * the right mode and not while a camera move is in flight. Entering downloads projector textures
 * once, moves the dollhouse spectator and fades the overlay in. Picking a point moves back, fades
 * the overlay out and restores the regular spectator.
 */
using System;
using Core.TourBuilder;
using Core.Utils;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public class DollhouseModule : IDisposable
    {
        public bool IsInDollhouse;
        private readonly IDollhouseSpectator spectator;
        private readonly IDollhouseMaterialStrategy strategy;
        private readonly UniTask<Texture2D[]> meshTexturesAwaiter;
        public bool DollhouseOnTransaction => onTransaction;
        /// <summary>
        /// Raised while textures load and while the spectator is moving; cleared in the tween
        /// callbacks.
        /// </summary>
        private bool onTransaction = false;

        public ISubject<Unit> ToDollhouse { get; } = new Subject<Unit>();
        public ISubject<Unit> ToRegular { get; } = new Subject<Unit>();
        public ISubject<Vector2> Pan { get; } = new Subject<Vector2>();
        public ISubject<Unit> ToRegularCallback { get; } = new Subject<Unit>();

        public DollhouseModule(ITourObject baseComponent, float fieldOfView,
            Aabb boundaries, IDollhouseModuleAssetsProvider assets, ITourEnvironment env)
        {
            // The spectator is fixed at creation to the sphere around the tour bounds, with 2.5 s
            // camera moves.
            spectator = new SimpleDollhouseSpectator(
                env.CreateGameObject("DollhouseSpectator").transform,
                boundaries.GetCenterOfCircumscribedSphere(),
                boundaries.GetRadiusOfCircumscribedSphere(),
                fieldOfView,
                2.5f);

            ToDollhouse
                .Where(vector2 => !IsInDollhouse && !onTransaction)
                .Subscribe(async _ =>
                {
                    // The switch is under way from here, so a second request made during the
                    // download is filtered out; a failed download lets a later request try again.
                    onTransaction = true;
                    try
                    {
                        // Runs on the first entry only; later entries reuse the textures already
                        // handed to the strategy.
                        if (!strategy.IsTexturesProvided)
                        {
                            var materialNames = strategy.GetMaterialNames();
                            Debug.Log($"names : {materialNames}");
                            var result = await assets.GetMeshesTexturesAsync(materialNames);
                            strategy.ProvideUv(result);
                        }
                    }
                    finally
                    {
                        onTransaction = false;
                    }

                    // Reached only when the download did not throw; an exception leaves the view
                    // unchanged.
                    ToDollhouse0(baseComponent);
                });


            // Picking a point while in the dollhouse is the way back to the walking view.
            baseComponent.Point.Where(vector2 => IsInDollhouse && !onTransaction)
                .Subscribe(async (point) =>
                {
                    ToRegular0(baseComponent, point);
                    strategy.Tween10();
                });

            baseComponent.RotateSpectator.Where(vector2 => IsInDollhouse)
                .Subscribe(spectator.RotateAroundOrigin);

            Pan.Where(vector2 => IsInDollhouse).Subscribe(spectator.Pan);

            // Feeds the current point's position in as a raw point request.
            ToRegular.Subscribe(unit => baseComponent.RawPoint.OnNext(baseComponent.CurrentTourPoint.Position));

            // Zoom is not filtered by mode, so it reaches the dollhouse spectator outside
            // dollhouse view too.
            baseComponent.Zoom.Subscribe(spectator.Zoom);

            // The handlers above read strategy only when they run, so assigning it here works as
            // long as nothing is emitted before the constructor returns.
            strategy = new DollhouseMaterialStrategyForBatchedMeshes();
            baseComponent.MaterialController.AddStrategy(strategy);
            strategy.ChangeFakes.Subscribe((value) =>
            {
                if (value) baseComponent.MaterialController.EnableFakes();
                else baseComponent.MaterialController.DisableFakes();
            });
        }

        private void ToDollhouse0(ITourObject baseComponent)
        {
            IsInDollhouse = true;
            baseComponent.MaterialController.DisableFakes();
            // Starts from the regular spectator's pose, so the move begins where the walking
            // camera is.
            spectator.Set(baseComponent.RegularSpectator.Position, baseComponent.RegularSpectator.Rotation);
            spectator.Attach(baseComponent.AttachablesContainer);

            onTransaction = true;
            spectator.MoveSmoothlyToTarget(() => { onTransaction = false; });

            strategy.Tween01();
        }

        private void ToRegular0(ITourObject tourObject, TourPoint point)
        {
            IsInDollhouse = false;

            onTransaction = true;
            spectator.MoveSmoothlyTo(point.Position, () =>
            {
                onTransaction = false;
                tourObject.RegularSpectator.Set(point.Position, spectator.Rotation);
                tourObject.RegularSpectator.Attach(tourObject.AttachablesContainer);
            });

            // Sent as soon as the move starts, not when it finishes.
            ToRegularCallback.OnNext(Unit.Default);
        }

        public void Dispose()
        {
            strategy.Dispose();
        }
    }
}
