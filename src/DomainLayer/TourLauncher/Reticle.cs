/*
 * Places a marker at a raycast hit, facing along the surface normal, and turns it on the first
 * time it is placed. Disable hides it again.
 */
using UnityEngine;

namespace DomainLayer.TourLauncher
{
    public class Reticle : MonoBehaviour
    {
        public float max = 7;
        public float min = 1.5f;

        public void Handle(Vector3 position, Vector3 normal)
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            transform.position = position;
            transform.LookAt(position + normal);
        }

        public void Handle(RaycastHit hit)
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            transform.position = hit.point;
            transform.LookAt(hit.point + hit.normal);
        }

        public void Handle(Ray ray, RaycastHit hit)
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            // The marker stays on the ray at a clamped distance, e.g. a hit 10 units away with max
            // 7 puts it 7 units out, and a hit 0.5 away puts it at 1.5.
            var distance = Mathf.Clamp((hit.point - ray.origin).magnitude, min, max);
            transform.position = ray.origin + ray.direction * distance;
            transform.LookAt(transform.position + hit.normal);
        }


        public void Disable()
        {
            if (!gameObject.activeSelf)
                return;
            
            gameObject.SetActive(false);
        }
    }
}
