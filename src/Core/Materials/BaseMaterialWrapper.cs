/*
 * Declares the abstract wrapper base and its one concrete subclass, whose parameterless
 * constructor lets Pool<T> create it through new T().
 */
using UnityEngine;

namespace Core.Materials
{
    public abstract class BaseMaterialWrapper
    {
        public  BaseMaterialWrapper()
        {
            
        }
        
        public void DoShit()
        {
            
        }
    }
    
    public class RegularMaterialWrapper:BaseMaterialWrapper
    {
        public RegularMaterialWrapper()
            {
            
            }
    }
}
