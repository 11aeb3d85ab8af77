/*
 * Shows a stereo panorama: one cube per eye, each on its own layer and drawn with a material that
 * projects six textures of the current tour point, follows the matching eye camera of a
 * BinocularSubSpectator. The sub-spectator moves its two eye cameras half the separation to each
 * side of itself every frame. AttachSpectator subscribes to the tour object's point stream. On
 * each point the module fades the cubes out, loads both eyes' textures, applies them, moves the
 * spectator to the point and fades back in. Without an assets provider the module only moves the
 * spectator and builds no cubes or layer masks. SetEyesCameras and SetMainDisplayCamera call into
 * the spectator, so one must be attached first.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Core.Utils;
using Core.TourBuilder;
using Object = UnityEngine.Object;
using DG.Tweening;
using UniRx.Async;
using UniRx;

namespace Core.TourModules.BinocularModule
{
    public class BinocularSubSpectator : MonoBehaviour
    {   
        /// <summary>
        /// Spacing between the eye cameras; each eye is moved half of it along its own right axis.
        /// </summary>
        public float Separation;
        public Camera left;
        public Camera right;
        public Camera mainDisplayCam;
        public Transform tleft;
        public Transform tright;
        public Transform tmainDisplayCam;

        /// <summary>
        /// These flags keep Update away from the eye and display transforms until they have been
        /// set.
        /// </summary>
        private bool HasEyes;
        private bool HasMainDisplay;
        void Start()
        {
            FetchNestedCameras();
        }

        void OnEnable()
        {
            FetchNestedCameras();
        }

        /// <summary>
        /// Runs only while no camera is assigned, and only when the children hold exactly three
        /// Camera components. The first two become the left and right eyes and the third becomes
        /// the main display, in GetComponentsInChildren order. Any other count leaves all three
        /// unset.
        /// </summary>
        private void FetchNestedCameras()
        {
            if (left == null && right == null && mainDisplayCam == null)
            {
                var cameras = GetComponentsInChildren<Camera>();
                if (cameras.Length==3)
                {
                    SetEyes(cameras[0], cameras[1]);
                    SetMainDisplay(cameras[2]);
                }
            }
        }

        /// <summary>
        /// The returned disposable clears the eye cameras and stops Update from moving them. The
        /// tleft and tright transforms stay stored.
        /// </summary>
        public IDisposable SetEyes(Camera leftEyeCamera, Camera rightEyeCamera)
        {
            left = leftEyeCamera;
            right = rightEyeCamera;
            tleft = leftEyeCamera.transform;
            tright = rightEyeCamera.transform;
            HasEyes = true;
            return Disposable.Create(() =>
            {
                HasEyes = false;
                left = null;
                right = null;
            });
        }

        public IDisposable SetMainDisplay(Camera mainDisplayCamera)
        {
            mainDisplayCam = mainDisplayCamera;
            tmainDisplayCam = mainDisplayCamera.transform;
            // Passing false keeps the camera's local position and rotation, so it travels with the
            // spectator from then on.
            tmainDisplayCam.SetParent(gameObject.transform, false);
            HasMainDisplay = true;
            return Disposable.Create(() =>
            {
                HasMainDisplay = false;
                mainDisplayCam = null;
            });
        }

        private void Update()
        {
            if (HasEyes)
            {
                // With Separation 0.064, the left eye sits 0.032 to its own left of the spectator
                // and the right eye 0.032 to its own right.
                tleft.position = (transform.position) - tleft.right * Separation * 0.5f;
                tright.position = (transform.position) + tright.right * Separation * 0.5f;
            }
            // The main display takes the left eye's rotation, so it looks where the eyes look.
            if (HasMainDisplay) tmainDisplayCam.rotation = tleft.rotation;
        }
    }


    public class BinocularModule : IDisposable
    {
        /// <summary>
        /// One material pair per module, shared with the box controller and disposed in Dispose.
        /// </summary>
        private readonly BinocularMaterial binocularMaterial = new BinocularMaterial();
        /// <summary>
        /// True when no assets provider was given. In that case no textures are loaded, no cubes
        /// are created and no layer culling is set.
        /// </summary>
        public readonly bool IsPseudoOnly;

        private IBinocularModuleAssetsProvider assets;
        private IDisposable tourClickDisposable;
        private GameObject root;
        public BinocularSubSpectator subspectator;
        private LayerMask leftEyeMask;
        private LayerMask rightEyeMask;
        public Transform getRoot => root.transform;

        private GameObject leftBox;
        private GameObject rightBox;
        private BinocularBoxController boxController;
        private ITourObject tourObject;

        private string leftBoxLayer;
        private string rightBoxLayer;
        
        private float eyesSeparation;

        public BinocularModule(ITourObject tourObject, ITourEnvironment env,
            string leftBoxLayer, string rightBoxLayer, IBinocularModuleAssetsProvider assets = null)
        {
            this.assets = assets;
            this.leftBoxLayer = leftBoxLayer;
            this.rightBoxLayer = rightBoxLayer;   
            this.tourObject = tourObject;
            
            IsPseudoOnly = assets == null;
            root = env.CreateGameObject("BinocularSpectator");
            // A newly added component starts enabled, but its Update does nothing until
            // AttachBoxes has run.
            boxController = root.AddComponent<BinocularBoxController>();
            boxController.Material = binocularMaterial;
        }

        /// <summary>
        /// Loads the left textures, then the right ones, and applies them. ApplyCubemaps resets
        /// alpha to 0, so alpha is set back to 1 to show the point at once. Callers do not wait for
        /// it.
        /// </summary>
        async void ApplyCubes(TourPoint point)
        {
            var leftTexs = await assets.GetTexturesForPointLeftEye(point.Id);
            var rightTexs = await assets.GetTexturesForPointRightEye(point.Id);
            binocularMaterial.ApplyCubemaps(leftTexs, rightTexs, point.Rotation);
            binocularMaterial.SetAlpha(1);
        }

        /// <summary>
        /// Yields to FixedUpdate between the loads and waits 300 ms before applying. Alpha is left
        /// at 0 by ApplyCubemaps.
        /// </summary>
        async UniTask ApplyCubesAsync(TourPoint point)
        {
            var leftTexs = await assets.GetTexturesForPointLeftEye(point.Id);
            await UniTask.Yield(PlayerLoopTiming.FixedUpdate);
            var rightTexs =
                await assets.GetTexturesForPointRightEye(point.Id);
            await UniTask.Yield(PlayerLoopTiming.FixedUpdate);
            await UniTask.Delay(TimeSpan.FromMilliseconds(300), PlayerLoopTiming.FixedUpdate);
            binocularMaterial.ApplyCubemaps(leftTexs, rightTexs, point.Rotation);
        }

        /// <summary>
        /// Hides the spectator and stops point handling. The subspectator reference and the cubes
        /// are kept.
        /// </summary>
        public void DetachSpectator()
        {
            subspectator?.gameObject.SetActive(false);
            tourClickDisposable?.Dispose();
        }
        
        public void AttachSpectator(BinocularSubSpectator subSpec)
        {
            // Drops the previous point subscription, so only one handler reacts to tour points.
            tourClickDisposable?.Dispose();
            
            subspectator = subSpec;
            subspectator?.gameObject.SetActive(true);
            tourObject.AttachToSpectator(subspectator.transform);
            subspectator.transform.parent = root.transform;

            boxController.Subspectator = subspectator;
            // The controller runs only when cube textures can exist.
            boxController.enabled = !IsPseudoOnly;
            // Applies a separation that was set before this spectator was attached.
            subspectator.Separation = eyesSeparation;

            tourClickDisposable = tourObject.Point.Subscribe(async point =>
            {             
                // In pseudo-only mode the spectator just glides to the point over 1.5 s.
                if (subspectator != null && IsPseudoOnly)
                {
                    subspectator.transform.DOMove(point.Position, 1.5f).SetEase(Ease.InOutQuad);
                }
                
                if(IsPseudoOnly) return;
                
                // Points are ignored while the spectator component is disabled.
                if (subspectator == null || !subspectator.enabled) return;
                
                // SwitchMesh(true) is called before the fade-out, and SwitchMesh(false) after the
                // fade-in, so the two calls bracket the whole transition.
                tourObject.MaterialController.SwitchMesh(true);

                // Fades from 1 to 0 over 0.35 s. The tween is tagged with this module as its
                // target.
                DOTween.To(binocularMaterial.SetAlpha, 1, 0, 0.35f).SetEase(Ease.InQuad).SetTarget(this);
            
                var leftTexs =
                    await assets.GetTexturesForPointLeftEye(point.Id);
                var rightTexs =
                    await assets.GetTexturesForPointRightEye(point.Id);

                //textures load with delay, until next frame try disable pseudoview mesh
                await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);
                // A later point has been chosen while these loaded: its own handler shows it.
                if (tourObject.CurrentTourPoint.Id != point.Id) return;
                // The cubes stay hidden while the spectator moves and are shown again when the
                // move completes.
                DisableBoxes();
                // This leaves alpha at 0, so the new textures stay invisible until the fade-in.
                binocularMaterial.ApplyCubemaps(leftTexs, rightTexs, point.Rotation);
                
                
                // Order: a 1.5 s move, then the cubes are shown, then a 0.65 s fade from 0 to 1,
                // then SwitchMesh(false), and finally unused assets are unloaded to free the
                // textures of earlier points.
                subspectator.transform.DOMove(point.Position, 1.5f).SetEase(Ease.InOutQuad)
                    .OnComplete(() =>
                    {
                        leftBox.SetActive(true);
                        rightBox.SetActive(true);
                        DOTween.To(binocularMaterial.SetAlpha, 0f, 1f, 0.65f).SetEase(Ease.OutQuad).SetTarget(this)
                            .OnComplete(async () =>
                            {
                                tourObject.MaterialController.SwitchMesh(false);
                                await Resources.UnloadUnusedAssets();
                            });
                    }); 

            });

            // Pseudo-only mode stops here: no masks, cubes or texture loading.
            if (IsPseudoOnly) return;
            
            leftEyeMask = LayerMask.GetMask(leftBoxLayer);
            rightEyeMask = LayerMask.GetMask(rightBoxLayer);

            boxController.Material = binocularMaterial;

            // Cubes are created on the first attach and reused on later ones. Each takes the layer
            // index of its named layer.
            if (leftBox == null) leftBox =
                CreateBox("leftBox", root.transform, binocularMaterial.LeftValue, LayerMask.NameToLayer(leftBoxLayer));
            if (rightBox == null) rightBox =
                CreateBox("rightBox", root.transform, binocularMaterial.RightValue, LayerMask.NameToLayer(rightBoxLayer));

            // Shrinks the unit cube primitive to 0.5 on each side around each eye.
            leftBox.transform.localScale = Vector3.one * 0.5f;
            rightBox.transform.localScale = Vector3.one * 0.5f;

            boxController.AttachBoxes(leftBox.transform, rightBox.transform);
            // Needs the spectator to have a main display camera already, for example one found by
            // FetchNestedCameras.
            subspectator.mainDisplayCam.enabled = false;
            // Shows the current point at full alpha without a transition.
            ApplyCubes(tourObject.CurrentTourPoint);
            binocularMaterial.SetAlpha(1f);
        }

        /// <summary>
        /// Reaches the attached spectator at once, and a spectator attached later.
        /// </summary>
        public void SetSeparation(float value)
        {
            eyesSeparation = value;
            if (subspectator != null) subspectator.Separation = value;
        }

        /// <summary>
        /// In full mode both eye layers are hidden from the main display, so the cubes render only
        /// to the eye cameras.
        /// </summary>
        public IDisposable SetMainDisplayCamera(Camera maindisplay)
        {
            var md = subspectator.SetMainDisplay(maindisplay);
            if (IsPseudoOnly) return md;

            maindisplay.LayerCullingHide(leftEyeMask);
            maindisplay.LayerCullingHide(rightEyeMask);

            return md;
        }

        /// <summary>
        /// Each eye sees its own cube layer and hides the other's. Disposing hides each eye's own
        /// layer, disables the controller and then releases the spectator's eye binding.
        /// </summary>
        public IDisposable SetEyesCameras(Camera left, Camera right)
        {
            var subspec = subspectator.SetEyes(left, right);
            if (IsPseudoOnly) return subspec;

            left.LayerCullingShow(leftEyeMask);
            left.LayerCullingHide(rightEyeMask);

            right.LayerCullingShow(rightEyeMask);
            right.LayerCullingHide(leftEyeMask);

            boxController.enabled = true;

            return Disposable.CreateWithState(subspec,
                (IDisposable d) =>
                {
                    left.LayerCullingHide(leftEyeMask);
                    right.LayerCullingHide(rightEyeMask);

                    boxController.enabled = false;
                    d.Dispose();
                });
        }

        /// <summary>
        /// Builds a cube with its collider removed and gives it the eye material and layer.
        /// Object.Destroy takes effect at the end of the frame.
        /// </summary>
        private static GameObject CreateBox(string name, Transform parent, Material material,
            LayerMask layer)
        {
            GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.name = name;
            box.transform.parent = parent;
            UnityEngine.Object.Destroy(box.GetComponent<Collider>());
            var mr = box.GetComponent<MeshRenderer>();
            mr.material = material;
            Debug.Log(layer.value);
            box.gameObject.layer = layer.value;

            return box;
        }

        /// <summary>
        /// Once boxes are attached, it moves each cube onto its eye every frame and passes both
        /// positions to the material, so each projection is centred on its eye.
        /// </summary>
        private class BinocularBoxController : MonoBehaviour
        {
            public BinocularMaterial Material;
            public BinocularSubSpectator Subspectator;
            public Transform LeftBox;
            public Transform RightBox;

            private bool _hasBoxes;

            public void AttachBoxes(Transform lBox, Transform rBox)
            {
                LeftBox = lBox;
                RightBox = rBox;
                _hasBoxes = true;
            }

            void Update()
            {
                if (!_hasBoxes) return;

                LeftBox.position = Subspectator.tleft.position;
                RightBox.position = Subspectator.tright.position;

                Material.UpdatePosition(LeftBox.position, RightBox.position);
            }
        }

        /// <summary>
        /// Holds two materials on the same shader, one per eye. Texture, matrix, position and alpha
        /// property IDs are looked up once here.
        /// </summary>
        private class BinocularMaterial : IDisposable
        {
            private readonly int[] prop_textureArray;
            private readonly int prop_matrix;
            private readonly int prop_position;
            private readonly int prop_alpha;
            private readonly Material l;
            private readonly Material r;
            public Material LeftValue => l;
            public Material RightValue => r;
            private Texture2D[] tempL;
            private Texture2D[] tempr;

            public BinocularMaterial()
            {
                var shader = Shader.Find("Velvovex/BinocularCubemapProjector");
                l = new Material(shader);
                r = new Material(shader);

                // Six IDs, txA0 to txA5, one per projected face.
                prop_textureArray = Enumerable.Range(0, 6)
                    .Select(i => Shader.PropertyToID($"txA{i}"))
                    .ToArray();
                prop_matrix = Shader.PropertyToID("mxA");
                prop_position = Shader.PropertyToID("posA");
                prop_alpha = Shader.PropertyToID("_Alpha");

            }

            public void UpdatePosition(Vector3 left, Vector3 right)
            {
                l.SetVector(prop_position, left);
                r.SetVector(prop_position, right);
            }

            /// <summary>
            /// Needs at least six textures per eye; index i is bound to txA{i}. The rotation is
            /// normalised before it becomes the projection matrix. Alpha is then reset to 0.
            /// </summary>
            public void ApplyCubemaps(Texture2D[] ltexture, Texture2D[] rtexture, Quaternion quaternion)
            {
                tempL = ltexture;
                tempr = rtexture;
                for (var i = 0; i < 6; i++)
                {
                    l.SetTexture(prop_textureArray[i], ltexture[i]);
                    r.SetTexture(prop_textureArray[i], rtexture[i]);
                }

                var matrix = quaternion.normalized.QuaternionToMatrix();
                l.SetMatrix(prop_matrix, matrix);
                r.SetMatrix(prop_matrix, matrix);
                SetAlpha(0);
            }

            public void SetAlpha(float value)
            {
                l.SetFloat(prop_alpha, value);
                r.SetFloat(prop_alpha, value);
            }
            
            /// <summary>
            /// Destroys both materials; the module's Dispose reaches this through the controller.
            /// </summary>
            public void Dispose()
            {
                tempL = null;
                tempr = null;
                Object.Destroy(l);
                Object.Destroy(r);
            }
        }

        /// <summary>
        /// Shows the cubes and fades them from 0 to 1 over 0.6 s. The cubes must already exist,
        /// which means a full-mode attach has run.
        /// </summary>
        public void Tween01()
        {
            EnableBoxes();
            DOTween.To(binocularMaterial.SetAlpha, 0f, 1f, 0.6f).SetEase(Ease.InOutCubic).SetTarget(this);
        }

        public void Tween10()
        {
            // Fades from 1 to 0 over 0.6 s and hides the cubes only when the fade finishes.
            DOTween.To(binocularMaterial.SetAlpha, 1f, 0f, 0.6f).SetEase(Ease.InOutCubic).SetTarget(this).OnComplete(DisableBoxes);
        }

        private void DisableBoxes()
        {
            leftBox.SetActive(false);
            rightBox.SetActive(false);
        }
        
        private void EnableBoxes()
        {
            leftBox.SetActive(true);
            rightBox.SetActive(true);
        }

        /// <summary>
        /// Ends point handling and destroys both eye materials. The root object and the cubes
        /// remain.
        /// </summary>
        public void Dispose()
        {
            tourClickDisposable?.Dispose();
            boxController.Material.Dispose();
        }
    }
}
