using System.Linq;
using CoreOfBastards.RenderStates;

namespace CoreOfBastards
{
    /// <summary>
    /// A tour whose behaviour is the set of modules of its current render state.
    /// </summary>
    public class TourObjectModuled
    {
        private RenderState current;

        /// <summary>
        /// Detaches the modules of the state it leaves, then tells each present module of the new state
        /// which state it serves and attaches it.
        /// </summary>
        public void RenderState(RenderState state)
        {
            if (current != null)
                foreach (var module in current.GetModuleList().Where(module => module != null))
                    module.Detach();

            current = state;
            foreach (var module in state.GetModuleList().Where(module => module != null))
            {
                module.ToState(state);
                module.Attach();
            }
        }
    }
}
