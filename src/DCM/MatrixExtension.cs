using UnityEngine;

namespace DCM {

    //! Matrix Extensions
    public static class MatrixExtension {
        //! Extension to get matrix scale factors
        public static Vector3 GetScale(this Matrix4x4 mat) {
            // Uses the lengths of the first three columns of the upper 3x3, each an axis scaled by
            // its factor, and ignores translation. The result is never negative, so a mirror shows
            // only in GetDeterminant.
            return new Vector3(Vector3.Magnitude(new Vector3(mat.m00, mat.m10, mat.m20)),
                               Vector3.Magnitude(new Vector3(mat.m01, mat.m11, mat.m21)),
                               Vector3.Magnitude(new Vector3(mat.m02, mat.m12, mat.m22)));
        }

        //! Extension to get determinant
        public static float GetDeterminant(this Matrix4x4 mat) {
            // Determinant of the upper-left 3x3 only. Scale (-1, 1, 1) gives -1, and a negative
            // value means the matrix mirrors.
            return mat.m00 * mat.m11 * mat.m22 +
                   mat.m01 * mat.m12 * mat.m20 +
                   mat.m02 * mat.m10 * mat.m21 -
                   mat.m02 * mat.m11 * mat.m20 -
                   mat.m01 * mat.m10 * mat.m22 -
                   mat.m00 * mat.m12 * mat.m21;
        }
    }

}
