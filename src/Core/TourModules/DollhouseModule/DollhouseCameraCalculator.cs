/*
 * Finds where the dollhouse camera should end up. The view direction is turned backwards and
 * upwards by a fixed angle, and a distance is chosen at which the bounding sphere fills the field
 * of view. A ray from the camera is then intersected with a sphere of that radius around the model
 * centre.
 */
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public static class DollhouseCameraCalculator
    {
        public static Vector3 GetDollhouseTargetPoint(Vector3 cameraPosition, Vector3 viewDirection, float fieldOfView,
            float angleFor3RdPerson, Vector3 sphereCenter, float sphereRadius)
        {
            var tragetDirection = GetTargetDirectionForDollhouse(viewDirection, angleFor3RdPerson);
            var distance = GetDistanceForDollhouseCamera(fieldOfView, sphereRadius);
            Vector3 point = Vector3.zero;
            // If the ray misses or only grazes, point keeps its zero value, and the zero vector is
            // returned.
            RaycastToSphereByMath(cameraPosition, tragetDirection, sphereCenter, distance, ref point);
            return point;
        }

        /// <summary>
        /// Flattens the view onto the ground, pitches it down by angle about the camera's
        /// horizontal right axis, then negates it. With 45 degrees and a level view, the unit
        /// result points back and up at 45 degrees.
        /// </summary>
        private static Vector3 GetTargetDirectionForDollhouse(Vector3 viewDir, float angle)
        {
            var projViewDir = new Vector3(viewDir.x, 0, viewDir.z);

            var crossVec = Vector3.Cross(Vector3.up, viewDir);

            return (Quaternion.AngleAxis(angle, crossVec) * projViewDir).normalized * -1;
        }

        private static float GetDistanceForDollhouseCamera(float fieldOfViewInDegrees, float sphereRadius)
        {
            // A sphere of radius r just fits the view cone when r / distance = sin(fov / 2); for
            // fov 60 and r 5 that gives 5 / 0.5 = 10.
            return sphereRadius / Mathf.Sin(fieldOfViewInDegrees * Mathf.Deg2Rad / 2);
        }

        private static void RaycastToSphereByMath(Vector3 rayOrigin, Vector3 rayDirection, Vector3 sphereCenter,
            float sphereRadius, ref Vector3 solution)
        {
            float a = sphereCenter.x;
            float b = sphereCenter.y;
            float c = sphereCenter.z;
            float x1 = rayOrigin.x;
            float y1 = rayOrigin.y;
            float z1 = rayOrigin.z;
            float i = rayDirection.x;
            float j = rayDirection.y;
            float k = rayDirection.z;
            // The direction arrives with unit length, so its magnitude also stands for the
            // squared-length term of the quadratic.
            float d = rayDirection.magnitude;
            float outSqrt = 2 * (x1 * i + y1 * j + z1 * k - i * a - j * b - k * c);
            float underSqrt = x1 * x1 - 2 * x1 * a + a * a + y1 * y1 - 2 * y1 * b + b * b + z1 * z1 - 2 * z1 * c + c * c -
                              sphereRadius * sphereRadius;
            float D = outSqrt * outSqrt - 4 * d * underSqrt;
            if (D < 0)
            {
                //No intersections between line and spere
                return;
            }
            else if (Mathf.Abs(D) < 0.0001f)
            {
                return;
            }
            else
            {
                // This is the larger root, the exit point along the direction; when the origin is
                // inside the sphere it is the only root with positive t.
                var t = (-outSqrt + Mathf.Sqrt(D)) / (2 * d);
                var point = rayOrigin * (1 - t) + t * (rayOrigin + rayDirection);
                solution = point;
            }
        }
    }
}
