/*
 * Serializable record of a mesh, a submesh index and a placement matrix, exposed through plain
 * properties over serialized private fields.
 */
using UnityEngine;

namespace DCM {
    //! Structure to hold information about mesh and transform
    [System.Serializable]
    public struct MeshInstance {
        //! Mesh
        [SerializeField]
        private Mesh _mesh;
        //! SubMesh index
        [SerializeField]
        private int _subMeshIndex;
        //! Transform
        [SerializeField]
        private Matrix4x4 _transform;

        public Mesh mesh {
            get {
                return _mesh;
            }

            set {
                _mesh = value;
            }
        }

        public int subMeshIndex {
            get {
                return _subMeshIndex;
            }

            set {
                _subMeshIndex = value;
            }
        }

        /// <summary>
        /// This is a matrix, not a Unity Transform. default(MeshInstance) holds an all-zero matrix,
        /// not identity.
        /// </summary>
        public Matrix4x4 transform {
            get {
                return _transform;
            }

            set {
                _transform = value;
            }
        }
    }
}
