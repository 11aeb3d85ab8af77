/*
 * Base for render states: each subclass supplies its module list, and GetModule searches it for
 * the first module of a requested type.
 */
using System.Collections.Generic;
using CoreOfBastards.Modules.Base;
using CoreOfBastards.Modules.Interfaces;
using UnityEngine;

namespace CoreOfBastards.RenderStates
{
    public abstract class RenderState
    {
        private ISpectator spectator;

        private IInputModel input;
        private IMeshProvider meshes;
        private IMaterialProvider materials;
        private ICameraProvider cameras;

        public abstract List<IModule> GetModuleList();
        public T GetModule<T>() where T : IModule
        {
            var list = GetModuleList();
            foreach(var module in list)
            {
                // Returns the first match in list order. Null entries never match, and when
                // nothing matches, NotImplementedException is thrown.
                if (module is T)
                    return (T)module;
            }

            throw new System.NotImplementedException();
        }
    }
}
