/*
 * Base for an input mode built around one manipulator prefab. Install creates the instance once
 * and then reuses it, activates it and its input module, and points every Canvas, inactive ones
 * included, at the mode's event camera. Attach must follow Install, since it parents the tour's
 * spectator to the instance and subscribes through Map.
 */
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DomainLayer.TourLauncher
{
    public abstract class ModeInstaller<T> : MonoBehaviour, IModeInstaller where T : MonoBehaviour
    {
        public T prefab;
        public T instance;
        public CompositeDisposable disposable;

        public virtual void Install()
        {
            if (instance == null)
            {
                instance = Instantiate(prefab);
            }

            instance.gameObject.SetActive(true);
            ActivateInputModule();
            var canvases = Resources.FindObjectsOfTypeAll<Canvas>();
            foreach (var canvas in canvases)
            {
                canvas.worldCamera = GetEventCamera();
            }
        }

        protected abstract void ActivateInputModule();

        protected abstract void DeactivateInputModule();
        protected abstract Camera GetEventCamera();

        public void Attach(ITourObject tourObject)
        {
            // A fresh CompositeDisposable per attach, so re-attaching drops the previous mapping
            // instead of stacking a second one.
            disposable?.Dispose();
            disposable = new CompositeDisposable();
            tourObject.AttachToSpectator(instance.transform);
            Map(tourObject);
        }

        protected abstract void Map(ITourObject tourObject);

        public void Detach()
        {
            disposable?.Dispose();
            instance.transform.parent = null;
        }

        public void Release()
        {
            DeactivateInputModule();
            if (instance != null)
                instance.gameObject.SetActive(false);
        }
    }
}
