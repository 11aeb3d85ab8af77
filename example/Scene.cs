// The host's part: builds the scene that the engine would load (no scene file is written), installs the
// composition root, injects the scene's entry point and launcher, and serves the sample tour over loopback.
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Core.TourModules.BinocularModule;
using DataAccessLayer;
using DomainLayer;
using DomainLayer.TourLauncher;
using DomainLayer.TourLauncher.Vr;
using Stubs;
using Tests.TourBuilding;
using UniRx;
using UnityEngine;
using Zenject;

namespace Example
{
    /// <summary>
    /// Owns everything one run needs. The constructor follows a fixed order: reset the engine,
    /// prepare folders and the server, install and configure the container, build and wire the
    /// objects while they are inactive, inject, then activate. Dispose undoes the engine state, the
    /// server and the folders.
    /// </summary>
    public sealed class Scene : IDisposable
    {
        public readonly DiContainer Container = new DiContainer();
        public readonly TourServer Server;
        public readonly string WorkFolder, CoreFolder, CacheFolder;
        public readonly List<string> Callbacks = new List<string>();
        public readonly Camera MainCamera;
        public readonly MobileEntryPoint EntryPoint;
        public readonly TourLauncher Launcher;
        public readonly ManipulatingManager Manager;
        public readonly BinocularSubSpectator Binspec;
        public readonly ToastController Toast;
        public ITourObject Tour { get; private set; }

        /// <summary>The sample tour beside the program.</summary>
        public static string SampleFolder => Path.Combine(AppContext.BaseDirectory, "tour");

        public Scene()
        {
            // Starts from a clean engine state. Dispose resets it again.
            Engine.Reset();
            // Runs leave nothing in the repo: the core folder is a copy, caches and relative paths lie in a temporary folder.
            WorkFolder = Path.Combine(Path.GetTempPath(), "tourplayer-" + Guid.NewGuid().ToString("N"));
            CoreFolder = Path.Combine(WorkFolder, "core");
            CacheFolder = Path.Combine(WorkFolder, "cache");
            // Builds work on this copy. The server below serves the untouched sample folder.
            Copy(SampleFolder, CoreFolder);
            Directory.CreateDirectory(CacheFolder);
            // Dispose moves the current directory back out before deleting this folder.
            Directory.SetCurrentDirectory(WorkFolder);
            Server = new TourServer(SampleFolder);

            TourPlayerInstaller.Install(Container);
            var settings = Container.Resolve<IDestinationConverterSettings>();
            // Both paths are set before ResolveRoots. Host later reads LocalPath from the same
            // settings to find the cache.
            settings.LocalPath = CacheFolder;
            settings.RemotePath = Server.Url;
            Container.ResolveRoots();

            // Make leaves each root inactive. The roots are switched on together further down,
            // after wiring and injection.
            MainCamera = Make("Main Camera").AddComponent<Camera>();
            var canvas = Make("Canvas").AddComponent<Canvas>();
            Toast = Make("Toast").AddComponent<ToastController>();
            var reticle = Make("Reticle").AddComponent<Reticle>();

            var tour = Make("Tour");
            Launcher = tour.AddComponent<TourLauncher>();
            Launcher.cameraForFov = MainCamera;
            EntryPoint = tour.AddComponent<MobileEntryPoint>();
            EntryPoint.laucher = Launcher;

            // Prefabs stay out of the scene's activity; clones are activated by those who make them.
            var tvPrefab = Make("ManipulatorTV").AddComponent<ManipulatorTV>();
            var touchPrefab = Make("ManipulatorTouchable").AddComponent<ManipulatorTouchable>();
            var marker = Make("TransitionMarker");
            // The marker stays inactive and serves only as the transition prefab given to the path
            // controller below.
            marker.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Quad" };
            marker.AddComponent<TourTransitionPoint>();
            marker.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Velvovex/TransitionMarker"));

            var managerObject = Make("ManipulatingManager");
            Manager = managerObject.AddComponent<ManipulatingManager>();
            var tvInstaller = managerObject.AddComponent<TvModeInstaller>();
            tvInstaller.prefab = tvPrefab;
            tvInstaller.reticle = reticle;
            tvInstaller.tvCamera = MainCamera;
            var mobileInstaller = managerObject.AddComponent<MobileModeInstaller>();
            mobileInstaller.prefab = touchPrefab;
            mobileInstaller.tvCamera = MainCamera;

            var vr = Make("ManipulatorGoogleVR").AddComponent<ManipulatorGoogleVR>();
            vr.GetComponent<TourPathController>().transitionPrefab = marker.GetComponent<TourTransitionPoint>();

            var binocular = Make("BinocularSubSpectator");
            // Children are created active. They come alive when their inactive parent is
            // activated.
            foreach (var eye in new[] { "LeftEye", "RightEye", "Display" })
                Make(eye, binocular.transform).AddComponent<Camera>();
            // Added after the three eye cameras exist under the same object.
            Binspec = binocular.AddComponent<BinocularSubSpectator>();

            Manager.mainCamera = MainCamera;
            Manager.regularUI = canvas;
            Manager.toast = Toast;
            Manager.defaultInstaller = tvInstaller;
            Manager.mobileInstaller = mobileInstaller;
            Manager.launcher = Launcher;
            Manager.manVr = vr;
            Manager.binspec = Binspec;

            // Injection happens after every field is wired and before any object is activated.
            Container.Inject(EntryPoint);
            Container.Inject(Launcher);
            // Only these roots are activated. The TV, touch and marker prefabs stay inactive.
            foreach (var go in new[] { MainCamera.gameObject, canvas.gameObject, Toast.gameObject, reticle.gameObject, tour, managerObject, vr.gameObject, binocular })
                go.SetActive(true);
            // Tour always follows the launcher's latest tour. Host reads it for its queries.
            Launcher.OnTourChanged.Subscribe(t => Tour = t);
            // Each message the entry point sends to the host callback is appended here, and State
            // prints the list.
            EntryPoint.SetAndroidCallback(message => Callbacks.Add(message));
            // One frame lets the newly activated components start before the first command.
            Engine.Frame();
        }

        /// <summary>
        /// Only parentless objects are deactivated. Children keep their default active state and
        /// follow their parent.
        /// </summary>
        private static GameObject Make(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            else go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Target paths come from replacing the source prefix. Directories are made first so every
        /// file has a place. to is created separately so an empty source still yields the folder.
        /// File.Copy does not overwrite, but the new folder has a fresh Guid name, so it starts
        /// empty.
        /// </summary>
        private static void Copy(string from, string to)
        {
            foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to));
        }

        public void Dispose()
        {
            // The current directory moves out of the work folder so the folder is not in use when
            // deleted. A failed delete is ignored and leaves the folder behind.
            Engine.Reset();
            Server.Dispose();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try { Directory.Delete(WorkFolder, true); }
            catch (IOException) { }
        }
    }
}
