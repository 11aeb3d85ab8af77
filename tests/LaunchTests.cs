using System.Collections.Generic;
using System.Linq;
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

                Assert.Equal(new[] { "unityTourBuilded" }, player.Scene.Callbacks);
                Assert.Equal(new[] { 1, 2, 3 }, player.Tour.PointController.Points.Keys.OrderBy(k => k));
                Assert.Equal(new[] { "floor", "walls", "ceiling" }, player.Tour.MaterialController.UsualRenderers.Select(r => r.name));
                Assert.Equal(new[] { "sofa_fake", "Wrap (_fake)" }, player.Tour.MaterialController.FakesRenderers.Select(r => r.name));
                Assert.Equal(1, player.Tour.CurrentTourPoint.Id);
                Assert.Equal(Player.Point(1), player.Faces("txB"));
                Assert.Equal(new Vector3(2, 1.6f, 2), player.Tour.RegularSpectator.Position);
                Assert.Contains("input mode: touch", player.Run("state"));
            }
        }

        [Fact]
        public void AMissingMetaFileGivesNoCallbackAndTheLoopGoesOn()
        {
            using (var player = new Player())
            {
                var errors = new List<string>();
                Application.logMessageReceived += Log;
                try
                {
                    player.Run("build 1 512 nothing-here.json");
                    player.Until(() => errors.Count > 0);
                    player.Host.Frames(30);

                    Assert.Empty(player.Scene.Callbacks);
                    Assert.Contains(errors, e => e.Contains("NullReferenceException"));
                    player.Launch();
                    Assert.Equal(new[] { "unityTourBuilded" }, player.Scene.Callbacks);
                }
                finally
                {
                    Application.logMessageReceived -= Log;
                }

                void Log(string message, string stack, LogType type)
                {
                    if (type == LogType.Exception) errors.Add(message);
                }
            }
        }

        [Fact]
        public void ObjImportMakesTrianglesInUnitySpaceNamedByGroup()
        {
            var lines = new[]
            {
                "v 0 0 0", "v 2 0 0", "v 2 3 0", "v 0 3 1",
                "vt 0 0", "vt 1 0", "vt 1 1", "vt 0 1",
                "g floor", "usemtl floor_mat", "f 1/1 2/2 3/3 4/4",
                "g roof", "f 1/1 2/2 3/3"
            };

            var (objects, vertices) = ObjParser.ParseObjects(lines);
            var meshes = objects.SelectMany(o => MeshExtractorFromObjects.ExecuteWithDividing(o, vertices)).ToArray();

            Assert.Equal(new[] { "floor", "roof" }, meshes.Select(m => m.name));
            Assert.Equal("floor_mat", objects[0].MaterialName);
            var floor = meshes[0];
            Assert.Equal(6, floor.vertices.Length);
            Assert.Equal(new[] { 2, 1, 0, 5, 4, 3 }, floor.triangles);
            Assert.Equal(new Vector3(2, 0, 3), floor.vertices[2]);
            Assert.Equal(new Vector3(0, 1, 3), floor.vertices[5]);
            Assert.Equal(new Vector2(1, 1), floor.uv[2]);
            Assert.Equal(3, meshes[1].triangles.Length);
        }
    }
}
