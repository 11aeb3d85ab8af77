/*
 * Dwell marker for one tour point. It fades in and out through the material's _Fade value. While
 * triggered it fills a _FillProgress value over two seconds, then executes the shared shot command
 * with the point's position.
 */
using Core.TourBuilder;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace DomainLayer.TourLauncher.Vr
{
    [RequireComponent(typeof(MeshRenderer))]
    public class TourTransitionPoint : MonoBehaviour
    {
        private bool activated = false;
        public bool Activated => activated;
        private float activateTimer = 0f;
        private float timeToAction = 2f;

        private MeshRenderer markerRenderer;
        
        private ReactiveCommand<Vector3> shotDelegate;
        private TourPoint point;

        public void AtatchPoint(TourPoint point, ReactiveCommand<Vector3> shotDelegate)
        {
            gameObject.SetActive(true);
            this.point = point;
            this.shotDelegate = shotDelegate;
            // Places the marker 1.45 units below the point (-1.5 + 0.05) and tilts it 90 degrees
            // about X relative to the point's rotation.
            var pos = new Vector3(point.Position.x, point.Position.y-1.5f+.05f,point.Position.z);
            
            gameObject.transform.position = pos;
            gameObject.transform.rotation = point.Rotation*Quaternion.Euler(90,0,0);
            
            // Resetting the dwell state keeps a reused marker from carrying progress over from its
            // previous point.
            activated = false;
            activateTimer = 0f;

        }

        public void ShowUp(float timer)
        {
            DOTween.To(SetFade, 0, 1, timer).SetEase(Ease.InCirc);
        }
        
        public void ShowOff(float timer)
        {
            // The object is deactivated only once the fade completes, so it stays visible while
            // fading.
            DOTween.To(SetFade, 1, 0, timer).SetEase(Ease.InCirc)
                .OnComplete(() => gameObject.SetActive(false));
        }

        private void SetFade(float value)
        {
            markerRenderer.material.SetFloat("_Fade",value);
        }

        // Start is called before the first frame update
        void Start()
        {
            markerRenderer = GetComponent<MeshRenderer>();

        }

        public void OnTrig()
        {
            activated = true;
        }

        public void OnDeTrig()
        {
            activated = false;
            
            markerRenderer.material.SetFloat("_FillProgress",-1f);
            activateTimer = 0f;
        }

        // Update is called once per frame
        void Update()
        {
            if (!activated) return;
            if (activated) activateTimer += Time.deltaTime;
            if (activateTimer >= timeToAction)
            {
                activated = false;
                // After firing, the timer is left at -1, so this frame writes a fill of -0.5 and
                // the next dwell starts from -1 unless OnDeTrig or AtatchPoint resets it.
                activateTimer = -1f;
                shotDelegate?.Execute(point.Position);
            }
            
            // Fill is the elapsed fraction: one second into a two-second dwell writes 0.5.
            markerRenderer.material.SetFloat("_FillProgress",activateTimer/timeToAction);
        }
    }
}
