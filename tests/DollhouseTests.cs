/*
 * Checks dollhouse mode on a launched sample tour. It covers the fly-out to a target derived from
 * the model's bounding sphere, the overlays and hidden fakes while outside, the tap that flies
 * back to a point, panning by mouse drag, and the toast when the tour has no material file. Two
 * cases call the camera calculator and the orbiting spectator directly, without a tour, to check
 * the flight distance and the limits on turning up and down.
 */
using System.Linq;
using Core.TourModules.DollhouseModule;
using DomainLayer.TourLauncher.Providers;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DollhouseTests
    {
        /// <summary>
        /// Counts overlay materials as each usual renderer's materials beyond its first, so 0 means
        /// none are applied.
        /// </summary>
        private static int Overlays(Player player) =>
            player.Tour.MaterialController.UsualRenderers.Sum(r => r.sharedMaterials.Length - 1);

        [Fact]
        public void DFliesOutToTheModelAndATapFliesBackInAtAPoint()
        {
            using (var player = new Player())
            {
                player.Launch();
                var regular = player.Tour.RegularSpectator;
                var bounds = player.Tour.GetMeshBoundaries();
                // The expected target is computed before the key press from the regular
                // spectator's pose, the main camera's field of view, a 45 degree rise and the mesh
                // bounds' circumscribed sphere.
                var target = DollhouseCameraCalculator.GetDollhouseTargetPoint(regular.Position, regular.Rotation * Vector3.forward,
                    player.Scene.MainCamera.fieldOfView, 45f, bounds.GetCenterOfCircumscribedSphere(), bounds.GetRadiusOfCircumscribedSphere());
                var module = player.Tour.GetModule<DollhouseModule>();

                player.Run("key D");
                // Under way from the request on, so a second one made during the download is refused.
                Assert.True(module.DollhouseOnTransaction);
                player.Run("key D");
                player.Until(() => module.IsInDollhouse && !module.DollhouseOnTransaction);
                Assert.Equal(3, Overlays(player));
                Assert.All(player.Tour.MaterialController.FakesRenderers, r => Assert.False(r.gameObject.activeSelf));
                Assert.Equal(target, player.Scene.MainCamera.transform.position);
                Assert.Contains("render mode: dollhouse", player.Run("state"));

                player.Run("tap 640 360");
                // The tap leaves the dollhouse at once, while the flight back is still under way.
                Assert.False(module.IsInDollhouse);
                player.Until(() => !module.DollhouseOnTransaction);
                var point = player.Tour.CurrentTourPoint.Position;
                Assert.Equal(point, player.Tour.RegularSpectator.Position);
                Assert.Equal(point, player.Scene.MainCamera.transform.position);
                // The fakes are shown again some frames later, so this waits rather than asserts.
                player.Until(() => player.Tour.MaterialController.FakesRenderers.All(r => r.gameObject.activeSelf));
                Assert.Equal(0, Overlays(player));
                Assert.Contains("input mode: touch  render mode: regular", player.Run("state"));
            }
        }

        [Fact]
        public void MeshTexturesComeThroughTheirMaterialsAndTheMeshesLoadAgain()
        {
            using (var player = new Player())
            {
                player.Launch();
                var assets = (GoodTourAssetsProvider)player.Tour.Assets;

                var textures = player.Await(assets.GetMeshesTextures(new[] { "floor", "walls" }));
                // Textures are found through the named meshes' materials: floor gives floor_mat
                // and walls gives wall_mat.
                Assert.Equal(new[] { "floor_mat", "wall_mat" }, textures.Select(t => t.name));

                var meshes = player.Await(assets.GetMeshesAsync()).Select(m => m.name).ToArray();
                // A second GetMeshesAsync loads the meshes again and yields the same names in the
                // same order.
                Assert.Equal(meshes, player.Await(assets.GetMeshesAsync()).Select(m => m.name));
            }
        }

        [Fact]
        public void WithMouseInputARightDragPansTheDollhouseSideways()
        {
            using (var player = new Player())
            {
                player.Launch();
                var module = player.Tour.GetModule<DollhouseModule>();
                player.Run("key D");
                player.Until(() => module.IsInDollhouse && !module.DollhouseOnTransaction);
                var spectator = GameObject.Find("DollhouseSpectator").transform;
                var start = spectator.position;
                var rotation = spectator.rotation;

                player.Run("right-drag 200 0");
                // In the default touch input a right drag leaves the spectator in place. Key W
                // brings the mouse input, where the drag pans.
                Assert.Equal(start, spectator.position);

                player.Run("key W");
                player.Run("right-drag 200 0");
                // Looking along +x, the drag to the right moves the view towards +z, 0.01 a pixel.
                Assert.Equal(start.x, spectator.position.x, 3);
                Assert.Equal(start.y, spectator.position.y, 3);
                Assert.Equal(start.z + 2f, spectator.position.z, 3);
                // Panning moves only the position, never the rotation.
                Assert.Equal(rotation, spectator.rotation);
            }
        }

        [Fact]
        public void WithoutAnMtlDShowsTheToastAndChangesNothing()
        {
            using (var player = new Player())
            {
                player.Launch("meta-plain.json");
                // meta-plain.json has no mtl, so no dollhouse module is built.
                Assert.Null(player.Tour.GetModule<DollhouseModule>());

                player.Run("key D");
                player.Host.Frames(30);

                Assert.Equal("Доллхаус отсутсвует для данного тура", player.Scene.Toast.Message);
                Assert.Contains("input mode: touch  render mode: regular", player.Run("state"));
                // The camera remains at point 1's position, (2, 1.6, 2).
                Assert.Equal(new Vector3(2, 1.6f, 2), player.Scene.MainCamera.transform.position);
                Assert.All(player.Tour.MaterialController.FakesRenderers, r => Assert.True(r.gameObject.activeSelf));
            }
        }

        [Fact]
        public void TheFlightEndsFarEnoughForTheWholeSphereAndAbove()
        {
            // Radius 10 seen with a 60 degree field of view needs 10 / sin(30) = 20.
            var flat = DollhouseCameraCalculator.GetDollhouseTargetPoint(Vector3.zero, Vector3.forward, 60f, 0f, Vector3.zero, 10f);
            Assert.Equal(new Vector3(0, 0, -20), flat);

            // A 45 degree rise keeps the distance of 20 but lifts the point. y equals -z, both
            // about 14.14, which is 20 times sin 45 and cos 45.
            var raised = DollhouseCameraCalculator.GetDollhouseTargetPoint(Vector3.zero, Vector3.forward, 60f, 45f, Vector3.zero, 10f);
            Assert.Equal(20f, raised.magnitude, 3);
            Assert.Equal(raised.y, -raised.z, 3);
            Assert.True(raised.y > 0);
        }

        [Fact]
        public void TheOrbitTurnsUpAndDownOnlyWithinTheBandOrBackToIt()
        {
            Engine.Reset();
            var camera = new GameObject("DollhouseSpectator").transform;
            var spectator = new SimpleDollhouseSpectator(camera, Vector3.zero, 5f, 60f, 2.5f);
            spectator.Origin = Vector3.zero;

            // From pitch 40, a y drag of -10 gives 41, so one unit of drag turns the pitch angle
            // by a tenth of a degree.
            spectator.Set(new Vector3(0, 5, -5), Quaternion.Euler(40, 0, 0));
            spectator.RotateAroundOrigin(new Vector2(0, -10));
            Assert.Equal(41f, camera.rotation.eulerAngles.x, 2);

            spectator.Set(new Vector3(0, 5, -5), Quaternion.Euler(70, 0, 0));
            spectator.RotateAroundOrigin(new Vector2(0, -10));
            // At 70 a further step to 71 is refused, while the step back to 69 is taken. At 10 the
            // step to 9 is refused in the same way.
            Assert.Equal(70f, camera.rotation.eulerAngles.x, 2);
            spectator.RotateAroundOrigin(new Vector2(0, 10));
            Assert.Equal(69f, camera.rotation.eulerAngles.x, 2);

            spectator.Set(new Vector3(0, 5, -5), Quaternion.Euler(10, 0, 0));
            spectator.RotateAroundOrigin(new Vector2(0, 10));
            Assert.Equal(10f, camera.rotation.eulerAngles.x, 2);
        }
    }
}
