/*
 * Tests smaller pieces one at a time, mostly without the Player harness: a render state attaching
 * the regular module and moving its holder, the materials pool and pool storage, reading scale
 * from a rotated matrix, the dummy asset provider, and MTL parsing past malformed lines. Further
 * tests cover camera sharing between binocular sub-spectators and with the binocular module, and
 * the VR mapper turning manipulator streams into tour streams. Tests that touch the scene call
 * Engine.Reset first, and the Spectator helper builds the sub-spectator each sharing test needs.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Materials;
using Core.TourModules.BinocularModule;
using CoreOfBastards;
using CoreOfBastards.Fabric;
using CoreOfBastards.RenderStates;
using DCM;
using DefaultNamespace;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.TourLauncher;
using DomainLayer.TourLauncher.Mappers;
using DomainLayer.TourLauncher.Providers;
using DomainLayer.TourLauncher.Vr;
using UniRx;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SmallCallsTests
    {
        [Fact]
        public void TheRenderStateTourAttachesTheRegularModuleWhichMovesItsHolder()
        {
            Engine.Reset();
            // BuildTour creates the RegularModule object that the render state later attaches to
            // and moves.
            new DefaultNamespace.TourBuilder().BuildTour();
            Assert.NotNull(GameObject.Find("RegularModule"));

            var state = RenderStateConstructor.GetRenderState<RegularDesktopRender>();
            var tour = new TourObjectModuled();
            tour.RenderState(state);
            Assert.True(state.Spectator.IsAttached);
            var holder = GameObject.Find("RegularModule").transform;

            state.Spectator.Set(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
            Assert.Equal(new Vector3(1, 2, 3), holder.position);
            // Turning from a yaw of 90 by 100 on x ends at 80; 900 on y then drives the pitch to
            // its 60 limit.
            state.Spectator.Rotate(new Vector2(100, 0));
            Assert.Equal(80f, holder.rotation.eulerAngles.y, 2);
            state.Spectator.Rotate(new Vector2(0, 900));
            Assert.Equal(60f, holder.rotation.eulerAngles.x, 2);
            state.Spectator.MoveSmoothlyTo(new Vector3(5, 2, 3));
            // MoveSmoothlyTo does not arrive at once, so 100 frames are run before the position is
            // compared exactly.
            for (var i = 0; i < 100; i++) Engine.Frame();
            Assert.Equal(new Vector3(5, 2, 3), holder.position);

            // Entering the state again detaches the module and attaches it anew.
            tour.RenderState(state);
            Assert.True(holder.gameObject.activeSelf);
        }

        [Fact]
        public void TheMaterialsPoolGivesOneRegularWrapperAndReadsBackWhatIsCached()
        {
            var pools = new MaterialsPoolController(new BaseMaterialWrapper[0]);
            var wrapper = pools.GetMaterial<RegularMaterialWrapper>();
            Assert.NotNull(wrapper);
            // Asking twice returns the same instance, so the controller hands out one regular
            // wrapper.
            Assert.Same(wrapper, pools.GetMaterial<RegularMaterialWrapper>());

            var storage = new PoolStorage();
            var pool = new Pool<RegularMaterialWrapper>();
            var stored = pool.Instantiate("a");
            storage.SetCache(pool);
            // The pool's only cached entry has as its Value the instance created with "a".
            Assert.Same(stored, storage.GetFromCache<RegularMaterialWrapper>().Single().Value);
        }

        [Fact]
        public void TheScaleOfARotatedMatrixIsReadPerAxis()
        {
            // A 90 degree turn about z changes the columns' directions but not their lengths, so
            // x, y and z read back as 1, 2 and 3 and the translation plays no part; 4 decimals
            // allow for float error.
            var scale = Matrix4x4.TRS(new Vector3(4, 5, 6), Quaternion.Euler(0, 0, 90), new Vector3(1, 2, 3)).GetScale();
            Assert.Equal(1f, scale.x, 4);
            Assert.Equal(2f, scale.y, 4);
            Assert.Equal(3f, scale.z, 4);
        }

        [Fact]
        public async Task TheDummyProviderGivesTheMapPlaceholderForEveryPoint()
        {
            Engine.Reset();
            // Any point id gets the same 16-pixel-wide placeholder; 3 is an arbitrary choice.
            var provider = new DummyAssetsProvider(new Tour(), null);
            var texture = await provider.GetTextureForPoint(3);
            Assert.Equal("map16nums", texture.name);
            Assert.Equal(16, texture.width);
        }

        [Fact]
        public void MtlParsingKeepsGoingPastABadLine()
        {
            var file = Path.GetTempFileName();
            // In order: map_Kd before any newmtl, a comment, a full material, a newmtl with no
            // name, and a material with only map_Ka.
            File.WriteAllLines(file, new[] { "map_Kd orphan.png", "# comment", "newmtl wall", "map_Kd wall.png", "newmtl", "newmtl floor", "map_Ka floor_a.png" });
            try
            {
                var materials = new MTLParser().Parse(file);
                // Neither the orphan map line nor the nameless newmtl produces a material.
                Assert.Equal(new[] { "wall", "floor" }, materials.Select(m => m.name));
                Assert.Equal("wall.png", materials[0].map_Kd);
                Assert.Equal("floor_a.png", materials[1].map_Ka);
                // floor never set map_Kd, and the orphan line before any material was not carried
                // over to it.
                Assert.Null(materials[1].map_Kd);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Adds three child cameras named left, right and display, then the sub-spectator, which
        /// the tests read back through left, right and mainDisplayCam.
        /// </summary>
        private static BinocularSubSpectator Spectator(string name)
        {
            var go = new GameObject(name);
            foreach (var eye in new[] { "left", "right", "display" })
                new GameObject(name + "." + eye).AddComponent<Camera>().transform.SetParent(go.transform, false);
            return go.AddComponent<BinocularSubSpectator>();
        }

        [Fact]
        public void ShareHandsTheCamerasOverAndTheUndoGivesThemBack()
        {
            Engine.Reset();
            var mine = Spectator("mine");
            var other = Spectator("other");
            var cameras = new[] { mine.left, mine.right, mine.mainDisplayCam };

            // Share returns a handle whose Dispose reverses the hand-over.
            var undo = mine.Share(other);
            Assert.False(mine.enabled);
            Assert.Equal("mine (shared)", mine.name);
            // The same three camera objects now sit in other, and the display camera is reparented
            // under it.
            Assert.Equal(cameras, new[] { other.left, other.right, other.mainDisplayCam });
            Assert.Equal(other.transform, cameras[2].transform.parent);

            undo.Dispose();
            Assert.Equal("mine", mine.name);
            Assert.True(mine.enabled);
            Assert.Equal(cameras, new[] { mine.left, mine.right, mine.mainDisplayCam });
            // The undo clears other's reference instead of leaving it pointing at the camera that
            // went back.
            Assert.Null(other.left);
            Assert.Equal(mine.transform, cameras[2].transform.parent);
        }

        [Fact]
        public void ShareWithTheModuleHandsTheCamerasToItsSpectatorAndTheUndoGivesThemBack()
        {
            using (var player = new Player())
            {
                player.Launch();
                // B is pressed before the module is fetched and given the cameras.
                player.Run("key B");
                var module = player.Tour.GetModule<BinocularModule>();
                var mine = Spectator("mine");
                var left = mine.left;

                var undo = mine.Share(module);
                Assert.Equal(left, player.Scene.Binspec.left);
                // The binocularRight layer bit is cleared in the shared left camera's culling
                // mask, so that camera does not render the layer.
                Assert.Equal(0, left.cullingMask & (1 << LayerMask.NameToLayer("binocularRight")));

                undo.Dispose();
                Assert.Equal(left, mine.left);
                Assert.Null(player.Scene.Binspec.left);
                Assert.Equal("mine", mine.name);
                Assert.True(mine.enabled);
            }
        }

        [Fact]
        public void TheVrMapperTurnsAShotIntoARawPointAndADragIntoARotation()
        {
            Engine.Reset();
            var tour = new TourObject(new GameObject("Attachables").transform);
            var manipulator = new GameObject("vr").AddComponent<ManipulatorGoogleVR>();
            var shots = new Subject<Vector3>();
            var drags = new Subject<Vector2>();
            ((ManipulatorVR)manipulator).Shot = shots;
            manipulator.Drag = drags;
            Vector3? raw = null;
            Vector2? rotation = null;
            tour.RawPoint.Subscribe(v => raw = v);
            tour.RotateSpectator.Subscribe(v => rotation = v);

            new VrMapper().Map(tour, manipulator);
            shots.OnNext(new Vector3(1, 2, 3));
            drags.OnNext(new Vector2(0.5f, 7));

            Assert.Equal(new Vector3(1, 2, 3), raw);
            // The drag is not passed through unchanged: (0.5, 7) arrives as the rotation (-5, 0).
            Assert.Equal(new Vector2(-5, 0), rotation);
        }
    }
}
