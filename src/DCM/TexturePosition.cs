/*
 * Serializable pairing of a texture list with a Rect, exposed through properties over serialized
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DCM {

    //! Structure for texture and position
    [System.Serializable]
    public struct TexturePosition {
        [SerializeField]
        private List<Texture2D> _textures;

        [SerializeField]
        private Rect _position;

        public IList<Texture2D> textures {
            get {
                return _textures;
            }

            // The setter casts to List<Texture2D>, so null or a List works, but another IList such
            // as an array throws InvalidCastException.
            set {
                _textures = (List<Texture2D>)value;
            }
        }

        public Rect position {
            get {
                return _position;
            }

            set {
                _position = value;
            }
        }
    }
}
