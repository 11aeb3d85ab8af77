// The host's part: the user's devices and the Android host's calls, typed as commands, and the state that
// shows what they did.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Core;
using DataAccessLayer;
using DomainLayer;
using DomainLayer.MetaControl;
using DomainLayer.TourLauncher;
using DomainLayer.TourLauncher.Vr;
using UnityEngine;
using UnityEngine.XR;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;

namespace Example
{
    /// <summary>
    /// Turns command lines into simulated input and reports the scene as text. Most input helpers
    /// set a device, run frames so the scene can react, then release the device and run more
    /// frames. Gaze and the queries run no frames of their own.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Stroke places its device Steps + 1 times: at fractions 0, 0.1 up to 1. That takes eleven
        /// frames, and the last placement lands exactly on the full distance.
        /// </summary>
        private const int Steps = 10;
        public readonly Scene Scene;
        /// <summary>
        /// Makes SetupPortfolioValidationPipeline run only once per Host. Later syncs go straight
        /// to ValidatePortfolio.
        /// </summary>
        private bool pipelineReady;

        public Host(Scene scene) { Scene = scene; }

        /// <summary>
        /// On a 1920x1080 screen this is (960, 540). Every stroke and pinch starts here.
        /// </summary>
        private static Vector2 Center => new Vector2(Screen.width / 2f, Screen.height / 2f);

        /// <summary>Runs frames; each gives background loads (files, HTTP, parsing) a moment.</summary>
        public void Frames(int count)
        {
            // A count of zero or less runs no frame.
            for (var i = 0; i < count; i++)
            {
                Engine.Frame();
                Thread.Sleep(1);
            }
        }

        /// <summary>Runs one command line; false on quit.</summary>
        public bool Run(string line, TextWriter output)
        {
            // Splits on spaces and tabs and drops empty parts, so "tap  10\t20" gives ["tap",
            // "10", "20"]. A blank line gives no parts and is ignored.
            var a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return true;
            // Parses with the invariant culture, so "1.5" reads the same under any locale. A
            // missing argument or a bad number throws, and nothing here catches it.
            float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
            switch (a[0])
            {
                case "build":
                    // The fourth argument is optional. Without it the build uses Scene.CoreFolder,
                    // the copied sample.
                    Scene.EntryPoint.BuildTour(new TourConfigObject
                    {
                        tour_id = a[1], target_tex_resolution = a[2], meta_file_path = a[3],
                        sd_core_folder_uri = a.Length > 4 ? a[4] : Scene.CoreFolder
                    });
                    break;
                case "build-direct": Scene.EntryPoint.BuildTour(a[1], a[2], a[3]); break;
                case "tap": Tap(new Vector2(F(1), F(2))); break;
                case "touch-drag": TouchDrag(new Vector2(F(1), F(2))); break;
                case "pinch": Pinch(F(1)); break;
                case "click": Click(new Vector2(F(1), F(2))); break;
                case "drag": Drag(new Vector2(F(1), F(2))); break;
                // Same stroke as "drag", but holding button 1 instead of button 0.
                case "right-drag": Drag(new Vector2(F(1), F(2)), 1); break;
                case "wheel":
                    Input.mouseScrollDelta = new Vector2(0, F(1));
                    Frames(1);
                    break;
                // Parsing ignores case, so "escape" and "Escape" both name KeyCode.Escape.
                case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
                case "gaze": Gaze(int.Parse(a[1])); break;
                case "sync": Sync(output); break;
                case "frames": Frames(int.Parse(a[1])); break;
                case "state": output.Write(State()); break;
                // False tells the caller's loop to stop. Every other command, even an unknown one,
                // returns true.
                case "quit": return false;
                default: output.WriteLine("unknown command: " + a[0]); break;
            }
            return true;
        }

        /// <summary>
        /// The finger is down for one frame, then lifted for two frames so the release is seen.
        /// </summary>
        public void Tap(Vector2 at)
        {
            Input.SetFinger(0, at);
            Frames(1);
            Input.SetFinger(0, null);
            Frames(2);
        }

        /// <summary>Moves a device from the screen's centre by a distance over a few frames, one step a frame.</summary>
        private void Stroke(Vector2 by, Action<Vector2> place)
        {
            // With by = (100, 0) on 1920x1080 the device goes to (960,540), (970,540) and so on up
            // to (1060,540), one position a frame.
            for (var i = 0; i <= Steps; i++)
            {
                place(Center + by * ((float)i / Steps));
                Frames(1);
            }
        }

        public void TouchDrag(Vector2 by)
        {
            // Finger 0 follows the stroke and is lifted only after the last placement.
            Stroke(by, at => Input.SetFinger(0, at));
            Input.SetFinger(0, null);
            Frames(2);
        }

        /// <summary>Two fingers moving apart (positive) or together (negative) by the distance.</summary>
        public void Pinch(float by)
        {
            // The fingers start 100 px either side of the centre. With by = 200, finger 1 moves
            // from centre+100 to centre+200 and finger 0 mirrors it from centre-100 to centre-200,
            // so their gap grows from 200 to 400. With by = -200 the gap shrinks to 0, and below
            // that the fingers pass each other.
            var gap = new Vector2(100, 0);
            Stroke(new Vector2(by / 2f, 0), at =>
            {
                Input.SetFinger(0, Center - gap - (at - Center));
                Input.SetFinger(1, at + gap);
            });
            Input.SetFinger(0, null);
            Input.SetFinger(1, null);
            Frames(2);
        }

        /// <summary>
        /// The position is set before the press, so press and release both happen at that point.
        /// </summary>
        public void Click(Vector2 at)
        {
            Input.mousePosition = at;
            Input.SetMouseButton(0, true);
            Frames(1);
            Input.SetMouseButton(0, false);
            Frames(1);
        }

        public void Drag(Vector2 by, int button = 0)
        {
            // The button goes down before the first stroke frame. That frame already places the
            // mouse at the centre, so the drag starts there and not at the old position.
            Input.SetMouseButton(button, true);
            Stroke(by, at => Input.mousePosition = at);
            Input.SetMouseButton(button, false);
            Frames(1);
        }

        /// <summary>
        /// The key is held for one frame and released for one frame.
        /// </summary>
        public void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            Frames(1);
            Input.SetKey(key, false);
            Frames(1);
        }

        /// <summary>The VR pointer's part: the active marker standing at the point is triggered.</summary>
        public void Gaze(int pointId)
        {
            // Takes the first active marker whose nearest point is pointId. If none matches it
            // only logs a warning.
            var marker = Markers().FirstOrDefault(m => PointOf(m) == pointId);
            if (marker == null) Debug.LogWarning($"No active marker for point {pointId}");
            else marker.OnTrig();
        }

        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects. The activeInHierarchy filter drops
        /// those, including the inactive marker prefab Scene builds.
        /// </summary>
        public TourTransitionPoint[] Markers() =>
            Resources.FindObjectsOfTypeAll<TourTransitionPoint>().Where(m => m.gameObject.activeInHierarchy).ToArray();

        /// <summary>The point a marker stands for: it lies on the floor under the point.</summary>
        public int PointOf(TourTransitionPoint marker)
        {
            var tour = Scene.Tour as TourObject;
            // Without a TourObject no point can be matched, so -1 is returned.
            if (tour == null) return -1;
            var at = marker.transform.position;
            // Picks the point nearest on the floor plane (x and z), ignoring height. A marker at
            // (2,0,3) matches a point at (2,5,3) before one at (0,0,0). First throws if the tour
            // has no points.
            return tour.PointController.Points.Values
                .OrderBy(p => new Vector2(p.Position.x - at.x, p.Position.z - at.z).sqrMagnitude).First().Id;
        }

        /// <summary>The portfolio sync as a caller makes it; waits until the tours are in and their content is fetched.</summary>
        public void Sync(TextWriter output)
        {
            var meta = Scene.Container.Resolve<MetaController>();
            if (!pipelineReady) meta.SetupPortfolioValidationPipeline();
            pipelineReady = true;
            var container = Scene.Container.Resolve<ITourDataContainer>();
            // The cache is wherever the player's LocalPath points now (a build moves it to its core folder).
            var cache = Scene.Container.Resolve<IDestinationConverterSettings>().LocalPath;
            // The tour count is taken before validation. The loop below waits until it changes, or
            // gives up after 15 s if it never does.
            var tours = container.PublicTours.Count;
            meta.ValidatePortfolio();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (container.PublicTours.Count == tours && clock.Elapsed.TotalSeconds < 15) Frames(1);
            // Then the new content is fetched: done once the cache has not changed for half a second.
            var files = -1;
            // quiet holds the time of the last change in file count. The loop ends after 0.5 s
            // with no change, or once the clock, which also covers the first wait, passes 30 s.
            for (var quiet = clock.Elapsed; clock.Elapsed - quiet < TimeSpan.FromSeconds(0.5) && clock.Elapsed.TotalSeconds < 30;)
            {
                Frames(1);
                var now = Directory.GetFiles(cache, "*", SearchOption.AllDirectories).Length;
                if (now != files) quiet = clock.Elapsed;
                files = now;
            }
            output.WriteLine("estates: " + string.Join(", ", container.PublicEstates.Select(e => $"{e.id} {e.title}")));
            output.WriteLine("tours: " + string.Join(", ", container.PublicTours.Select(t => $"{t.Id} {t.Title}")));
            var cached = Directory.GetFiles(cache, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(cache, f)).OrderBy(f => f).ToArray();
            output.WriteLine($"cache '{cache}' ({cached.Length} files): " + string.Join(" ", cached));
        }

        /// <summary>Which point, face and eye a sample face texture is (red 40 per point, green 40 per face, blue the eye).</summary>
        public static string FaceName(Texture texture)
        {
            // A null texture or any non-Texture2D gives "-".
            if (!(texture is Texture2D t)) return "-";
            var c = t.GetPixel(0, 0);
            // Rounding undoes the float scaling. A pixel of (80, 120, 200)/255 gives r=80, g=120,
            // b=200 and the name "p2f3R". Any blue other than 100 or 200 gives no eye suffix.
            int r = (int)Math.Round(c.r * 255), g = (int)Math.Round(c.g * 255), b = (int)Math.Round(c.b * 255);
            return $"p{r / 40}f{g / 40}{(b == 100 ? "L" : b == 200 ? "R" : "")}";
        }

        /// <summary>
        /// Reads six textures named prefix0 to prefix5, for example txA0 to txA5, and names each
        /// one.
        /// </summary>
        public static string Faces(Material m, string prefix) =>
            string.Join(" ", Enumerable.Range(0, 6).Select(i => FaceName(m.GetTexture(prefix + i))));

        public string State()
        {
            var s = new StringBuilder();
            // Read first because an active binocular sub-spectator decides both the input mode and
            // the render mode below.
            var binocularOn = Scene.Binspec.gameObject.activeSelf;
            s.AppendLine("callbacks: " + string.Join(", ", Scene.Callbacks));
            s.AppendLine("toast: " + (Scene.Toast.Message ?? "-"));
            s.AppendLine($"xr device: '{XRSettings.loadedDeviceName}' enabled: {XRSettings.enabled}");
            var tour = Scene.Tour as TourObject;
            var dollhouse = tour?.GetModule<DollhouseModule>();
            var binocular = tour?.GetModule<BinocularModule>();
            var touch = Scene.Manager.mobileInstaller.instance;
            var mouse = Scene.Manager.defaultInstaller.instance;
            // Precedence is cardboard, then an active touch manipulator, then an active mouse one,
            // then none.
            var input = binocularOn ? "cardboard" : touch != null && touch.gameObject.activeSelf ? "touch" : mouse != null && mouse.gameObject.activeSelf ? "mouse" : "none";
            var render = binocularOn ? "binocular" : dollhouse != null && dollhouse.IsInDollhouse ? "dollhouse" : "regular";
            s.AppendLine($"input mode: {input}  render mode: {render}");
            // Without a tour, the report ends after the modes.
            if (tour == null)
            {
                s.AppendLine("tour: none");
                return s.ToString();
            }
            s.AppendLine("points: " + string.Join(", ", tour.PointController.Points.Values.Select(p => $"{p.Id} at {p.Position} to [{string.Join(",", p.Passways)}]")));
            var meshes = tour.MaterialController.UsualRenderers.Select(r => r.name).ToArray();
            s.AppendLine("meshes: " + string.Join(", ", meshes));
            s.AppendLine("fakes: " + string.Join(", ", tour.MaterialController.FakesRenderers.Select(r => $"{r.name} ({(r.gameObject.activeSelf ? "on" : "off")})")));
            s.AppendLine($"modules: binocular{(binocular == null ? " none" : binocular.IsPseudoOnly ? " (pseudo)" : "")}, dollhouse{(dollhouse == null ? " none" : "")}");
            s.AppendLine("current point: " + tour.CurrentTourPoint.Id);
            s.AppendLine($"regular spectator: {tour.RegularSpectator.Position} euler {tour.RegularSpectator.Rotation.eulerAngles}");
            var m = tour.DefaultStrategy.defaultMaterial.Value;
            s.AppendLine($"faces A: {Faces(m, "txA")}");
            s.AppendLine($"faces B: {Faces(m, "txB")}  Fraction {m.GetFloat("Fraction"):F2}");
            if (dollhouse != null)
            {
                // If no DollhouseSpectator object exists, the null-conditionals print the position
                // and angles as empty.
                var spectator = GameObject.Find("DollhouseSpectator")?.transform;
                // Counts each renderer's materials beyond the first. A renderer with three shared
                // materials adds 2.
                var overlays = tour.MaterialController.UsualRenderers.Concat(tour.MaterialController.FakesRenderers).Sum(r => r.sharedMaterials.Length - 1);
                s.AppendLine($"dollhouse: {(dollhouse.IsInDollhouse ? "in" : "out")}{(dollhouse.DollhouseOnTransaction ? " (flying)" : "")}, spectator {spectator?.position} euler {spectator?.rotation.eulerAngles}, overlays {overlays}");
            }
            // The eye boxes are listed only when the tour has a binocular module and the
            // sub-spectator is active.
            if (binocular != null && binocularOn)
            {
                s.AppendLine($"sub-spectator: {Scene.Binspec.transform.position}");
                // Found by name among all MeshRenderers, inactive ones included, so a box that is
                // switched off is still reported as "off".
                foreach (var box in Resources.FindObjectsOfTypeAll<MeshRenderer>().Where(r => r.name == "leftBox" || r.name == "rightBox"))
                    s.AppendLine($"{box.name}: {(box.gameObject.activeSelf ? "on" : "off")} layer {LayerMask.LayerToName(box.gameObject.layer)} faces {Faces(box.sharedMaterial, "txA")} alpha {box.sharedMaterial.GetFloat("_Alpha"):F2}");
                s.AppendLine($"eye cameras: left mask {Scene.Binspec.left?.cullingMask}, right mask {Scene.Binspec.right?.cullingMask}");
            }
            s.AppendLine("markers: " + string.Join(", ", Markers().Select(mk => $"point {PointOf(mk)} at {mk.transform.position}")));
            var data = Scene.Container.Resolve<ITourDataContainer>();
            s.AppendLine($"container: {data.PublicEstates.Count} estates, {data.PublicTours.Count} tours");
            var local = Scene.Container.Resolve<IDestinationConverterSettings>().LocalPath;
            // A missing local folder is reported as 0 files instead of throwing.
            var files = Directory.Exists(local) ? Directory.GetFiles(local, "*", SearchOption.AllDirectories).Length : 0;
            s.AppendLine($"local folder '{local}': {files} files");
            return s.ToString();
        }
    }
}
