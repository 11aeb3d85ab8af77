/*
 * Abstract module base that declares three calls: switch to a render state, attach, and detach.
 */
using CoreOfBastards.RenderStates;
using UnityEngine;

namespace CoreOfBastards.Modules.Base
{
    public abstract class BaseModule<T> where T : IModule
    {
        public abstract void ToState(RenderState state);
        public abstract void Attach();
        public abstract void Detach();
    }
}
