/*
 * Checks movement and looking around inside a launched tour through Player commands: floor taps
 * and clicks move to a linked point, a tap toward an unlinked point does not, drags turn the
 * spectator with the pitch clamped, and the W and Q keys switch between mouse and touch input. One
 * test skips the player and builds a bare scene with a cube and a ManipulatorTV to see which
 * points its clicks shoot at. Another removes regularUI so that pressing R fails, then checks that
 * a later key is still handled.
 */
using System.Collections.Generic;
using DomainLayer.TourLauncher;
using UniRx;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NavigationTests
    {
        [Fact]
        public void ATapOnTheFloorBesidePointTwoMovesThere()
        {
            using (var player = new Player())
            {
                player.Launch();
                player.Run("tap " + Player.FloorAhead(5.5f));
                // A second tap within the shot debounce is dropped, not kept for later.
                player.Run("tap " + Player.FloorAhead(9.5f));
                // Waits until point 2's panorama is in txB, then gives the move 200 frames to
                // finish.
                player.Until(() => player.Faces("txB") == Player.Point(2));
                player.Host.Frames(200);

                Assert.Equal(2, player.Tour.CurrentTourPoint.Id);
                // txA now holds point 1's panorama, and Fraction at 1 marks the end of the blend
                // between the two slots.
                Assert.Equal(Player.Point(1), player.Faces("txA"));
                // Point 2 is 4 units along x from the start position (2,1.6,2) at the same height.
                Assert.Equal(new Vector3(6, 1.6f, 2), player.Tour.RegularSpectator.Position);
                Assert.Equal(1f, player.Tour.DefaultStrategy.defaultMaterial.Value.GetFloat("Fraction"));
            }
        }

        [Fact]
        public void ATapTowardAPointNotLinkedDoesNotJumpToIt()
        {
            using (var player = new Player())
            {
                player.Launch();
                player.Run("tap " + Player.FloorAhead(9.5f));
                // Enough frames for any move to finish, so the assertions below do not pass merely
                // because nothing has happened yet.
                player.Host.Frames(150);

                Assert.NotEqual(3, player.Tour.CurrentTourPoint.Id);
                Assert.NotEqual(new Vector3(10, 1.6f, 2), player.Tour.RegularSpectator.Position);
            }
        }

        [Fact]
        public void ADragTurnsTheViewWithThePitchHeldBetweenTheLimits()
        {
            using (var player = new Player())
            {
                player.Launch();
                player.Run("touch-drag 100 0");
                // The last argument is the number of decimal places compared.
                Assert.Equal(80f, player.Tour.RegularSpectator.Rotation.eulerAngles.y, 2);

                player.Run("touch-drag 0 2000");
                // A drag of 2000 is far past the limit, so the pitch stops at 60.
                Assert.Equal(60f, player.Tour.RegularSpectator.Rotation.eulerAngles.x, 2);

                player.Run("touch-drag 0 -4000");
                // Dragging back 4000 stops at the other limit, 300, which is -60 in Unity's 0 to
                // 360 Euler range.
                Assert.Equal(300f, player.Tour.RegularSpectator.Rotation.eulerAngles.x, 2);
            }
        }

        [Fact]
        public void AMouseClickOnNothingShootsAtTheLastPointHit()
        {
            // Clears the scene, because this test builds its own objects instead of using Player.
            Engine.Reset();
            var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.AddComponent<MeshCollider>();
            // A unit cube centred at z=5 has its near face at z=4.5, where the ray through the
            // screen centre hits.
            box.transform.position = new Vector3(0, 0, 5);
            var manipulator = new GameObject("ManipulatorTV").AddComponent<ManipulatorTV>();
            manipulator.RayCamera = new GameObject("Camera").AddComponent<Camera>();
            var shots = new List<Vector3>();
            manipulator.Shot.Subscribe(shots.Add);

            var host = new Example.Host(null);
            host.Click(new Vector2(Screen.width / 2f, Screen.height / 2f));
            // This click misses the cube and still produces a shot at the last point hit.
            host.Click(Vector2.zero);

            Assert.Equal(new[] { new Vector3(0, 0, 4.5f), new Vector3(0, 0, 4.5f) }, shots);
        }

        [Fact]
        public void AFailingSwitchToRegularModeIsLoggedAndTheLoopGoesOn()
        {
            using (var player = new Player())
            {
                // Without regularUI the switch triggered by R fails; W must still be handled
                // afterwards.
                player.Scene.Manager.regularUI = null;
                player.Run("key R");
                player.Run("key W");

                Assert.Contains("input mode: mouse", player.Run("state"));
            }
        }

        [Fact]
        public void MouseModeClicksMoveTheSameWayAndQGoesBackToTouch()
        {
            using (var player = new Player())
            {
                player.Launch();
                player.Run("key W");
                Assert.Contains("input mode: mouse", player.Run("state"));

                player.Run("click " + Player.FloorAhead(5.5f));
                player.Until(() => player.Faces("txB") == Player.Point(2));
                Assert.Equal(2, player.Tour.CurrentTourPoint.Id);

                player.Run("key Q");
                Assert.Contains("input mode: touch", player.Run("state"));
                // The plain drag command after Q, starting from point 2's view, ends at a yaw of
                // 90.
                player.Run("drag 100 0");
                Assert.Equal(90f, player.Tour.RegularSpectator.Rotation.eulerAngles.y, 2);
            }
        }
    }
}
