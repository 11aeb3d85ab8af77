using System;
using CoreOfBastards.Modules;
using CoreOfBastards.RenderStates;

namespace CoreOfBastards.Fabric
{
    public static class RenderStateConstructor
    {
        /// <summary>
        /// Builds a state with the modules the project has: a new RegularModule as its spectator. The
        /// providers that nothing implements yet stay unset.
        /// </summary>
        public static T GetRenderState<T>() where T : RenderState
        {
            if (typeof(T) == typeof(RegularDesktopRender))
                return (T)(RenderState)new RegularDesktopRender(new RegularModule(), null, null, null, null, null, null, null);

            throw new NotSupportedException($"No modules for {typeof(T).Name}");
        }
    }
}
