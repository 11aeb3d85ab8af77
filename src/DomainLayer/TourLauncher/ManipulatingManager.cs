/*
 * Drives the switch between regular, binocular (cardboard) and dollhouse render modes, and between
 * mouse, mobile and cardboard input. Start subscribes to the launcher's tour changes: a null tour
 * releases every input device, and a new tour resets to regular mode. Each render branch sets
 * where the manVr rig is parented, whether the regular UI shows, and which XR device loads through
 * the LoadDevice coroutine. It then calls Switch, which releases all installers and the VR mapper
 * before installing the one for the new input mode. Keys read in Update trigger the same
 * transitions.
 */
using System.Collections;
using Core;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;
using DomainLayer.TourLauncher.Mappers;
using DomainLayer.TourLauncher.Vr;
using UniRx;
using UnityEngine;
using UnityEngine.XR;

namespace DomainLayer.TourLauncher
{
    public class ManipulatingManager : MonoBehaviour
    {
        public Camera mainCamera;
        public Canvas regularUI;
        public ToastController toast;

        public TvModeInstaller defaultInstaller;
        public MobileModeInstaller mobileInstaller;
        public TourLauncher launcher;

        public ManipulatorVR manVr;
        public ManipulatorTV manTv;
        private ITourObject tourObject;
        private CompositeDisposable binocularDisposable;
        private System.IDisposable dollhouseReturn;

        public BinocularSubSpectator binspec; 

        private CardBoardMapper vrMapper = new CardBoardMapper();
        private InputMode mode = InputMode.Mouse;

        private void Start()
        {
            // Tied to this component's lifetime through AddTo, so it is disposed when the
            // component is destroyed.
            binocularDisposable = new CompositeDisposable();
            binocularDisposable.AddTo(this);
            
            TourPlusVr();
            // Launcher.Dispose publishes null before a new tour is published, so a relaunch passes
            // through a full release and then a reset to regular mode.
            launcher.OnTourChanged.Subscribe((to) =>
            {
                Debug.Log("TOUR CHANGED: " + to);
                tourObject = to;
                
                if (tourObject == null)
                {
                    releaseAllDevices();
                }
                else
                {
                    ToRegularModule();
                }  
            });

            // Runs before any tour exists, so the regular branch returns right after turning XR
            // off.
            SwitchRenderModule<RegularCoreModule>();
        }

        public void ToRegularModule()
        {
            Debug.Log("To Reguler");
            SwitchRenderModule<RegularCoreModule>();
        }

        public void ToBinocularModule()
        {
            Debug.Log("To Binocular");
            SwitchRenderModule<BinocularModule>();
        }

        public void ToDollhouseModule()
        {
            Debug.Log("To Dollhouse");
            SwitchRenderModule<DollhouseModule>();
        }

        /// <summary>
        /// Each branch checks its own type; an exception in another branch falls back to regular
        /// mode, while one in the regular branch is only logged.
        /// </summary>
        private void SwitchRenderModule<T>()
        {
            try
            {
                // Mobile input is installed before the cameras and UI change. When there is no
                // tour, the branch stops after the XR device is unloaded, leaving the mesh and
                // module untouched.
                if (typeof(T) == typeof(RegularCoreModule)) // Обычный рендер без вращений
                {
                    Debug.Log("To Regular 1");
                    Switch(InputMode.Mobile);
                    mainCamera.enabled = true;

                    // Возращаемся к обычному MAN Rig
                    manVr.gameObject.transform.SetParent(binspec.transform, false);
                    
                    // Меняем дисплей на стандартный
                    binspec.gameObject.SetActive(false);

                    // Включаем обычный UI
                    regularUI.gameObject.SetActive(true);

                    // Отключаем VR девайс
                    StartCoroutine(LoadDevice(""));

                    // Если тура вовсе нет, то выходим.
                    if (tourObject == null) return;
                    
                    // Меняем Mesh туру. Да, его нужно менять
                    tourObject.MaterialController.SwitchMesh(true);

                    // Detaching is skipped when the tour has no binocular module.
                    BinocularModule module = tourObject.GetModule<BinocularModule>();
                    if (module != null)
                    {
                        module.DetachSpectator();
                    }
                }

                if (typeof(T) == typeof(BinocularModule)) // Бинокулярный рендер
                {
                    // Without a tour the branch returns before Switch, so XR loads "cardboard" but
                    // the input mode stays as it was.
                    binspec.SetMainDisplay(mainCamera);
                    manVr.gameObject.transform.SetParent(mainCamera.transform, false);
                    regularUI.gameObject.SetActive(false);
                    StartCoroutine(LoadDevice("cardboard"));

                    // Если тура вовсе нет, то выходим.
                    if (tourObject == null) return;

                    // Пытаемся получить наш модуль и привязать к нему наш субспектатор.
                    BinocularModule module = tourObject.GetModule<BinocularModule>();
                    if (module != null)
                    {
                        // The module's subspectator is activated after attaching, then given
                        // binspec's eye and display cameras.
                        module.AttachSpectator(binspec);      
                        module.subspectator.gameObject.SetActive(true);
                        module.SetEyesCameras(binspec.left, binspec.right);
                        module.SetMainDisplayCamera(binspec.mainDisplayCam);
                    }
                    Switch(InputMode.Cardboard);
                }

                if (typeof(T) == typeof(DollhouseModule)) // Рендер доллхауса
                {
                    // A missing tour or a missing dollhouse module shows a toast and changes
                    // nothing else.
                    DollhouseModule module = tourObject?.GetModule<DollhouseModule>();
                    if (module == null)
                    {
                        toast.ShowMessage("Доллхаус отсутсвует для данного тура");
                        return;
                    }
                    
                    // While the dollhouse is in a transaction the request is ignored, leaving the
                    // current mode intact.
                    if (module.DollhouseOnTransaction)
                    {
                        Debug.Log("Dollhouse module can't switch on while transaction");
                        return;
                    }
                    
                    manVr.gameObject.transform.SetParent(mainCamera.transform, false);
                    regularUI.gameObject.SetActive(false);
                    
                    StartCoroutine(LoadDevice(""));

                    if (tourObject == null) return;

                    DollhouseModule dhmodule = tourObject.GetModule<DollhouseModule>();
                    if (dhmodule != null)
                    {
                        dhmodule.ToDollhouse.OnNext(Unit.Default);
                        // Take(1) returns to regular mode once, when the dollhouse reports it is
                        // done; one still waiting from an earlier entry is dropped, so none pile up.
                        dollhouseReturn?.Dispose();
                        dollhouseReturn = dhmodule.ToRegularCallback.Take(1).Subscribe(_ => SwitchRenderModule<RegularCoreModule>());
                    }
                    Switch(InputMode.Mobile);
                }
            }
            catch (System.Exception e)
            {
                // For the binocular or dollhouse branch, any error leads to a fresh switch to
                // regular mode. A failure inside the regular branch ends here without a retry, so
                // it cannot loop.
                Debug.LogError(e);
                if (typeof(T) != typeof(RegularCoreModule))
                    ToRegularModule();
            }
            

        }

        /// <summary>
        /// XRSettings.LoadDeviceByName takes effect at the end of the frame, so enabling or
        /// disabling XR waits one frame. An empty name or "None" turns XR off. Any other name turns
        /// XR on and stops XR from driving mainCamera's pose.
        /// </summary>
        private IEnumerator LoadDevice(string newDevice)
        {
            XRSettings.LoadDeviceByName(newDevice);
            yield return null;
            if (newDevice == "None" || newDevice == "")
            {
                XRSettings.enabled = false;
                
                // Only this branch checks mainCamera for null; the XR-on branch uses it directly.
                if (mainCamera != null)
                    mainCamera.ResetAspect();
            }
            else
            {
                XRSettings.enabled = true;
                mainCamera.ResetAspect();
                XRDevice.DisableAutoXRCameraTracking(mainCamera, true);
            }
        }

        /// <summary>
        /// Every installer and the VR mapper are released first, so only the new mode's input path
        /// stays active. Cardboard mapping is called even when tourObject is null.
        /// </summary>
        public void Switch(InputMode to)
        {
            mode = to;
            
            releaseAllDevices();

            switch (mode)
            {
                case InputMode.Mouse:
                    defaultInstaller.Install();
                    Debug.Log("MODE MOUSE TOUROBJ: " + tourObject);
                    if (tourObject != null)
                        defaultInstaller.Attach(tourObject);

                    break;
                case InputMode.Mobile:
                    mobileInstaller.Install();
                    Debug.Log("MODE Mobile TOUROBJ: " + tourObject);
                    if (tourObject != null)
                        mobileInstaller.Attach(tourObject);
                    break;
                case InputMode.Cardboard:
                    // The same CardBoardMapper instance is mapped again after each earlier Dispose
                    // in releaseAllDevices.
                    vrMapper.Map(tourObject, manVr);
                    break;
            }
            Debug.Log("Switched to mode: " + mode);
        }

        private void releaseAllDevices()
        {
            if (defaultInstaller != null)
                defaultInstaller.Release();
            
            if (mobileInstaller != null)
                mobileInstaller.Release();

            vrMapper.Dispose();


            
            // binspec is re-parented under this manager on every release.
            binspec.transform.SetParent(transform);
        }

        /// <summary>
        /// Q and W change only the input mode. R, B, D and Escape (on key down rather than key up)
        /// change the render mode. Several keys in one frame run in this order.
        /// </summary>
        public void Update()
        {
            if (Input.GetKeyUp(KeyCode.Q))
                Switch(InputMode.Mobile);
            if (Input.GetKeyUp(KeyCode.W))
                Switch(InputMode.Mouse);
            if (Input.GetKeyUp(KeyCode.R))   
                ToRegularModule();
            if (Input.GetKeyUp(KeyCode.B))
                ToBinocularModule();
            if (Input.GetKeyUp(KeyCode.D))
                ToDollhouseModule();
            if (Input.GetKeyDown(KeyCode.Escape)) {
                ToRegularModule();
            }
        }

        private void TourPlusVr()
        {
        }
    }
}
