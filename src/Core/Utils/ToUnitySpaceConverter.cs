/*
 * Converts positions and rotations into Unity's frame by swapping the y and z components.
 * Positions become (x, z, y); QuaternionA reorders to (x, -z, y, w) and adds a 180 degree turn
 * about Unity's y axis, while QuaternionB builds (-x, z, y, w) with no turn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils
{
    public static class ToUnitySpaceConverter
    {
        /// <summary>
        ///     Converter for points to unity space
        /// </summary>
        public static Vector3 Vector3(float x, float y, float z)
        {
            return new Vector3(x, z, y);
        }

        public static Quaternion QuaternionA(float x, float y, float z, float w)
        {
            // The Euler factor is on the left, so the 180 degree turn is applied after the
            // reordered rotation.
            return Quaternion.Euler(0, 180, 0)* new Quaternion(x, -z, y, w);
        }
        
        
    
        public static Quaternion QuaternionB(float x, float y, float z, float w)
        {
            return new Quaternion(-x, z, y, w);
        }

        public static Quaternion QuaternionA(Quaternion q)
        {
            return QuaternionA(q.x, q.y, q.z, q.w);
        }

        public static Quaternion QuaternionA(List<double> value)
        {
            // The list must hold at least four values in x, y, z, w order, or the indexer throws
            // ArgumentOutOfRangeException.
            return QuaternionA((float) value[0], (float) value[1], (float) value[2],
                (float) value[3]);
        }


        public static Quaternion QuaternionB(List<double> value)
        {
            return QuaternionB((float) value[0], (float) value[1], (float) value[2],
                (float) value[3]);
        }
    }
}
