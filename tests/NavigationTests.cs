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
                player.Until(() => player.Faces("txB") == Player.Point(2));
                player.Host.Frames(100);

                Assert.Equal(2, player.Tour.CurrentTourPoint.Id);
                Assert.Equal(Player.Point(1), player.Faces("txA"));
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
                Assert.Equal(80f, player.Tour.RegularSpectator.Rotation.eulerAngles.y, 2);

                player.Run("touch-drag 0 2000");
                Assert.Equal(60f, player.Tour.RegularSpectator.Rotation.eulerAngles.x, 2);

                player.Run("touch-drag 0 -4000");
                Assert.Equal(300f, player.Tour.RegularSpectator.Rotation.eulerAngles.x, 2);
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
                player.Run("drag 100 0");
                Assert.Equal(90f, player.Tour.RegularSpectator.Rotation.eulerAngles.y, 2);
            }
        }
    }
}
