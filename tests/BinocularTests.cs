using System.Linq;
using Core.TourModules.BinocularModule;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

namespace Tests
{
    public class BinocularTests
    {
        private static MeshRenderer Box(string name) =>
            Resources.FindObjectsOfTypeAll<MeshRenderer>().SingleOrDefault(r => r.name == name);

        private static string EyeFaces(string box) => Example.Host.Faces(Box(box).sharedMaterial, "txA");

        [Fact]
        public void BShowsEachEyeItsOwnPanoramaAndAGazeMovesToAMarker()
        {
            using (var player = new Player())
            {
                player.Launch();
                player.Run("key B");
                player.Until(() => player.Host.Markers().Length > 0 && Box("leftBox") != null && EyeFaces("leftBox") == Player.Point(1, "L"));

                Assert.Equal("cardboard", XRSettings.loadedDeviceName);
                Assert.Equal(Player.Point(1, "R"), EyeFaces("rightBox"));
                int left = LayerMask.NameToLayer("binocularLeft"), right = LayerMask.NameToLayer("binocularRight");
                Assert.Equal(left, Box("leftBox").gameObject.layer);
                Assert.Equal(right, Box("rightBox").gameObject.layer);
                var binspec = player.Scene.Binspec;
                Assert.True((binspec.left.cullingMask & (1 << left)) != 0 && (binspec.left.cullingMask & (1 << right)) == 0);
                Assert.True((binspec.right.cullingMask & (1 << right)) != 0 && (binspec.right.cullingMask & (1 << left)) == 0);
                Assert.Equal(new[] { 2 }, player.Host.Markers().Select(player.Host.PointOf));

                player.Run("gaze 2");
                player.Host.Frames(100);
                Assert.Equal(1, player.Tour.CurrentTourPoint.Id);
                player.Host.Frames(30);
                Assert.Equal(2, player.Tour.CurrentTourPoint.Id);
                player.Until(() => EyeFaces("leftBox") == Player.Point(2, "L") && Vector3.Distance(binspec.transform.position, new Vector3(6, 1.6f, 2)) < 1e-3f
                                   && player.Host.Markers().Select(player.Host.PointOf).OrderBy(p => p).SequenceEqual(new[] { 1, 3 }));
                Assert.Equal(Player.Point(2, "R"), EyeFaces("rightBox"));

                player.Run("key R");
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
                Assert.True(player.Tour.GetModule<BinocularModule>().IsPseudoOnly);
                player.Run("key B");
                player.Until(() => player.Host.Markers().Length > 0);

                Assert.Null(Box("leftBox"));
                Assert.Null(Box("rightBox"));
                player.Run("gaze 2");
                player.Until(() => Vector3.Distance(player.Scene.Binspec.transform.position, new Vector3(6, 1.6f, 2)) < 1e-3f);
                Assert.Equal(2, player.Tour.CurrentTourPoint.Id);
            }
        }
    }
}
