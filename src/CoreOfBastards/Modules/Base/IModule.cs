using CoreOfBastards.RenderStates;

namespace CoreOfBastards.Modules.Base
{
    /// <summary>
    /// A part of a render state: told which state it serves, then attached to the tour or detached from it.
    /// </summary>
    public interface IModule
    {
        bool IsAttached { get; }
        void ToState(RenderState state);
        void Attach();
        void Detach();
    }
}
