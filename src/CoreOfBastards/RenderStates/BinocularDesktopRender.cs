/*
 * Render state that RegularModule.ToState recognises by type. Its constructor takes a spectator,
 * input and providers, and GetModuleList throws NotImplementedException, so GetModule on it throws
 * too.
 */
using CoreOfBastards.Modules;
using CoreOfBastards.Modules.Base;
using CoreOfBastards.Modules.Interfaces;
using System;
using System.Collections.Generic;

namespace CoreOfBastards.RenderStates
{
    public class BinocularDesktopRender : RenderState
    {
        public BinocularDesktopRender(ISpectator spectator, IInputModel input, IMeshProvider meshes,
            IMaterialProvider materials, ICameraProvider cameras)
        {
        }

        public override List<IModule> GetModuleList()
        {
            throw new NotImplementedException();
        }
    }
}
