/*
 * Holds a manager with a click-point method and an internal handler whose constructor takes an
 * enumerator over string-keyed wrappers, the same pair type Pool<T> enumerates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Materials
{
    public class MaterialsManager
    {


        public void MoveToClickPoint(Vector3 v3)
        {
            
        }
    }
    
    internal class TransactionHandler<T> where T:BaseMaterialWrapper
    { 

        private IEnumerator<KeyValuePair<string, T>> materialWrappers;

        public TransactionHandler(IEnumerator<KeyValuePair<string, T>> enumerator)
        {
            
        }

        private void hide()
        {
        }

        private void show()
        {
        }
    }
}
