/*
 * Drives a launched sample tour through binocular mode and checks the scene: each eye's panorama
 * box, its layer and camera culling mask, the XR device, the eye separation and gaze moves between
 * points. Other cases run a tour without binocular data, where only the moves happen, and a tour
 * whose point 2 faces load late, where the last requested point must be the one shown. Each case
 * builds its own Player and advances frames by hand.
 */
using System.IO;
using System.Linq;
using Core.TourModules.BinocularModule;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

namespace Tests
{
    public class BinocularTests
    {
        /// <summary>
        /// Searches every loaded MeshRenderer and gives null while the box is not built yet.
        /// SingleOrDefault throws if two renderers share the name.
        /// </summary>
        private static MeshRenderer Box(string name) =>
            Resources.FindObjectsOfTypeAll<MeshRenderer>().SingleOrDefault(r => r.name == name);

        /// <summary>
        /// Reads the box material's faces under the txA prefix, in the form Player.Point builds,
        /// e.g. Point(1, "L") is "p1f0L p1f1L ... p1f5L".
        /// </summary>
        private static string EyeFaces(string box) => Example.Host.Faces(Box(box).sharedMaterial, "txA");

        [Fact]
        public void BShowsEachEyeItsOwnPanoramaAndAGazeMovesToAMarker()
        {
            using (var player = new Player())
            {
                player.Launch();
                player.Run("key B");
                // Waits for markers, both boxes and the left eye's point 1 faces together, so the
                // checks below start only once all are in place.
                player.Until(() => player.Host.Markers().Length > 0 && Box("leftBox") != null && EyeFaces("leftBox") == Player.Point(1, "L"));

                Assert.Equal("cardboard", XRSettings.loadedDeviceName);
                Assert.Equal(Player.Point(1, "R"), EyeFaces("rightBox"));
                int left = LayerMask.NameToLayer("binocularLeft"), right = LayerMask.NameToLayer("binocularRight");
                Assert.Equal(left, Box("leftBox").gameObject.layer);
                Assert.Equal(right, Box("rightBox").gameObject.layer);
                var binspec = player.Scene.Binspec;
                // A set bit n in a culling mask draws layer n. The left camera draws the left
                // box's layer and not the right one, and the right camera does the reverse, so
                // each eye sees only its own panorama.
                Assert.True((binspec.left.cullingMask & (1 << left)) != 0 && (binspec.left.cullingMask & (1 << right)) == 0);
                Assert.True((binspec.right.cullingMask & (1 << right)) != 0 && (binspec.right.cullingMask & (1 << left)) == 0);
                Assert.Equal(new[] { 2 }, player.Host.Markers().Select(player.Host.PointOf));
                player.Tour.GetModule<BinocularModule>().SetSeparation(0.064f);
                player.Host.Frames(1);
                Assert.Equal(0.064f, Vector3.Distance(binspec.left.transform.position, binspec.right.transform.position), 4);

                player.Run("gaze 2");
                // The gaze dwell lasts more than 100 frames and at most 130: the point is still 1
                // after 100 frames and is 2 after 30 more.
                player.Host.Frames(100);
                Assert.Equal(1, player.Tour.CurrentTourPoint.Id);
                player.Host.Frames(30);
                Assert.Equal(2, player.Tour.CurrentTourPoint.Id);
                player.Until(() => EyeFaces("leftBox") == Player.Point(2, "L") && Vector3.Distance(binspec.transform.position, new Vector3(6, 1.6f, 2)) < 1e-3f
                                   && player.Host.Markers().Select(player.Host.PointOf).OrderBy(p => p).SequenceEqual(new[] { 1, 3 }));
                Assert.Equal(Player.Point(2, "R"), EyeFaces("rightBox"));

                player.Run("key R");
                // Regular mode unloads the XR device, which leaves an empty device name.
                Assert.Equal("", XRSettings.loadedDeviceName);
                Assert.Contains("input mode: touch  render mode: regular", player.Run("state"));
            }
        }

        [Fact]
        public void WithoutBinocularDataOnlyTheMovesAreMade()
        {
            using (var player = new Player())
            {
                player.Launch("meta-plain.json");
                // meta-plain.json carries no binocular data, so the module works pseudo-only and
                // builds no eye boxes.
                Assert.True(player.Tour.GetModule<BinocularModule>().IsPseudoOnly);
                player.Run("key B");
                player.Until(() => player.Host.Markers().Length > 0);

                Assert.Null(Box("leftBox"));
                Assert.Null(Box("rightBox"));
                player.Run("gaze 2");
                player.Until(() => Vector3.Distance(player.Scene.Binspec.transform.position, new Vector3(6, 1.6f, 2)) < 1e-3f);
                Assert.Equal(2, player.Tour.CurrentTourPoint.Id);

                // A disposed module no longer follows the tour's points.
                player.Tour.GetModule<BinocularModule>().Dispose();
                player.Tour.RawPoint.OnNext(new Vector3(10, 1.6f, 2));
                player.Host.Frames(120);
                Assert.Equal(3, player.Tour.CurrentTourPoint.Id);
                Assert.Equal(new Vector3(6, 1.6f, 2), player.Scene.Binspec.transform.position);
            }
        }

        [Fact]
        public void WhenTheFirstOfTwoQuickPointsLoadsSlowerTheLastOneIsShown()
        {
            using (var player = new Player())
            {
                // Point 2's faces are not in the core folder: they come from the server, later than point 3's.
                foreach (var file in Directory.GetFiles(Path.Combine(player.Scene.CoreFolder, "512"), "2-*.jpg", SearchOption.AllDirectories))
                    File.Delete(file);
                player.Launch();
                player.Run("key B");
                player.Until(() => Box("leftBox") != null && EyeFaces("leftBox") == Player.Point(1, "L"));

                player.Tour.RawPoint.OnNext(new Vector3(6, 1.6f, 2));
                player.Tour.RawPoint.OnNext(new Vector3(10, 1.6f, 2));
                // Waits until point 2's last right-eye face reaches the core folder, so its slower
                // load has finished before the checks.
                player.Until(() => File.Exists(Path.Combine(player.Scene.CoreFolder, "512", "right", "2-5.jpg")));
                player.Host.Frames(200);

                Assert.Equal(3, player.Tour.CurrentTourPoint.Id);
                Assert.Equal(Player.Point(3, "L"), EyeFaces("leftBox"));
                Assert.Equal(new Vector3(10, 1.6f, 2), player.Scene.Binspec.transform.position);
                // The regular panorama under txB and the regular spectator also end at point 3,
                // not the earlier point 2.
                Assert.Equal(Player.Point(3), player.Faces("txB"));
                Assert.Equal(new Vector3(10, 1.6f, 2), player.Tour.RegularSpectator.Position);
            }
        }
    }
}
