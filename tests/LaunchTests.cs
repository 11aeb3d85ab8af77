/*
 * Drives a Player harness through tour launches and checks the scene each one leaves behind: the
 * sample tour's callback, points, renderers, start point and spectator position, a direct build
 * that caches its meta file, a relaunch over a running tour, and a missing meta file. Each test
 * owns its Player in a using block, so disposal runs even when an assertion throws, and
 * LoggedExceptions gathers error messages for the test to inspect afterwards. The last test
 * bypasses the player and feeds OBJ text straight into ObjParser and MeshExtractorFromObjects.
 */
using System.IO;
using System.Linq;
using DataAccessLayer;
using Core.Utils.ModelImport;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LaunchTests
    {
        [Fact]
        public void BuildTourLaunchesTheSampleWithTheStartPanorama()
        {
            using (var player = new Player())
            {
                player.Launch();

                // Exactly one callback is expected; a second entry would mean the build reported
                // twice.
                Assert.Equal(new[] { "unityTourBuilded" }, player.Scene.Callbacks);
                // Keys are sorted first so the check does not depend on the dictionary's
                // enumeration order.
                Assert.Equal(new[] { 1, 2, 3 }, player.Tour.PointController.Points.Keys.OrderBy(k => k));
                Assert.Equal(new[] { "floor", "walls", "ceiling" }, player.Tour.MaterialController.UsualRenderers.Select(r => r.name));
                Assert.Equal(new[] { "sofa_fake", "Wrap (_fake)" }, player.Tour.MaterialController.FakesRenderers.Select(r => r.name));
                Assert.Equal(1, player.Tour.CurrentTourPoint.Id);
                // The panorama read from the txB slot must be point 1's at launch.
                Assert.Equal(Player.Point(1), player.Faces("txB"));
                Assert.Equal(new Vector3(2, 1.6f, 2), player.Tour.RegularSpectator.Position);
                Assert.Contains("input mode: touch", player.Run("state"));
            }
        }

        [Fact]
        public void TheDirectBuildCachesWhatItReadsInTheAppsFolder()
        {
            using (var player = new Player())
            {
                try
                {
                    player.Run("build-direct 1 512 meta.json");
                    // The settings are resolved only after the first callback, so the build has
                    // already reported when the container is queried.
                    player.Until(() => player.Scene.Callbacks.Count > 0);

                    Assert.Equal(Application.persistentDataPath, player.Scene.Container.Resolve<IDestinationConverterSettings>().LocalPath);
                    // The file may be written after the callback, so the test waits for it instead
                    // of asserting at once.
                    player.Until(() => File.Exists(Path.Combine(Application.persistentDataPath, "meta.json")));
                }
                finally
                {
                    // Deletes the persistent data folder recursively, even after a failed
                    // assertion, so a cached meta.json cannot carry over into later tests.
                    Directory.Delete(Application.persistentDataPath, true);
                }
            }
        }

        [Fact]
        public void ALaunchOverARunningTourLetsTheOldOneGoQuietly()
        {
            using (var player = new Player())
            using (var errors = new LoggedExceptions())
            {
                player.Launch();
                player.Run("tap " + Player.FloorAhead(5.5f));
                // The blend to the new point has begun when the second launch disposes the tour.
                player.Until(() => player.Faces("txB") == Player.Point(2));
                // Kept to prove after the relaunch that the player holds a different tour
                // instance.
                var old = player.Tour;

                player.Run("build 1 512 meta.json");
                // A count of two is the first launch's callback plus the one from the new build.
                player.Until(() => player.Scene.Callbacks.Count == 2);
                // Extra frames give anything left over from the old tour time to run and log
                // before the log is checked.
                player.Host.Frames(100);

                Assert.NotSame(old, player.Tour);
                Assert.Empty(errors.Messages);
            }
        }

        [Fact]
        public void AMissingMetaFileGivesNoCallbackAndTheLoopGoesOn()
        {
            using (var player = new Player())
            using (var errors = new LoggedExceptions())
            {
                player.Run("build 1 512 nothing-here.json");
                // Waits for the first logged error, then runs 30 more frames to show the loop
                // keeps going after it.
                player.Until(() => errors.Messages.Count > 0);
                player.Host.Frames(30);

                Assert.Empty(player.Scene.Callbacks);
                // The failure ends up in the log as a NullReferenceException and does not escape
                // the test.
                Assert.Contains(errors.Messages, e => e.Contains("NullReferenceException"));
                // A normal launch afterwards yields exactly one callback, so the failed build left
                // no stray callback behind.
                player.Launch();
                Assert.Equal(new[] { "unityTourBuilded" }, player.Scene.Callbacks);
            }
        }

        [Fact]
        public void ObjImportMakesTrianglesInUnitySpaceNamedByGroup()
        {
            // floor has a four-corner face, roof and side are triangles, s lines and a blank line
            // are mixed in, side uses v/t/n and back uses v//n.
            var lines = new[]
            {
                "v 0 0 0", "v 2 0 0", "v 2 3 0", "v 0 3 1",
                "vt 0 0", "vt 1 0", "vt 1 1", "vt 0 1",
                "vn 0 1 0",
                "g floor", "usemtl floor_mat", "f 1/1 2/2 3/3 4/4", "s 1",
                "g roof", "f 1/1 2/2 3/3", "s off",
                "g side", "f 1/4/1 2/3/1 3/2/1", "",
                "g back", "f 1//1 2//1 3//1"
            };

            // The objects index into one shared vertex list, which is passed to the extractor
            // alongside each object.
            var (objects, vertices) = ObjParser.ParseObjects(lines);
            var meshes = objects.SelectMany(o => MeshExtractorFromObjects.ExecuteWithDividing(o, vertices)).ToArray();

            Assert.Equal(new[] { "floor", "roof", "side", "back" }, meshes.Select(m => m.name));
            Assert.Equal("floor_mat", objects[0].MaterialName);
            var floor = meshes[0];
            Assert.Equal(6, floor.vertices.Length);
            // The quad is split into triangles 1-2-3 and 1-3-4, each with its own vertex copies,
            // and indices are emitted in reverse order.
            Assert.Equal(new[] { 2, 1, 0, 5, 4, 3 }, floor.triangles);
            // OBJ y and z are swapped: v 2 3 0 becomes (2,0,3), and v 0 3 1, the last corner of
            // the second triangle, becomes (0,1,3).
            Assert.Equal(new Vector3(2, 0, 3), floor.vertices[2]);
            Assert.Equal(new Vector3(0, 1, 3), floor.vertices[5]);
            Assert.Equal(new Vector2(1, 1), floor.uv[2]);
            // roof is a single triangle, so three indices.
            Assert.Equal(3, meshes[1].triangles.Length);
            // v/t/n keeps the texture index, v//n has none.
            Assert.Equal(new[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) }, meshes[2].uv);
            Assert.Empty(meshes[3].uv);
        }
    }
}
