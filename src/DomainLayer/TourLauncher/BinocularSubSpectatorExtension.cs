/*
 * Extension methods that lend one spectator's eye cameras and main display camera to another
 * spectator or to a binocular module. While lent, the lending spectator is disabled and its name
 * gets a " (shared)" suffix. The returned disposable hands the cameras back. It reads them back
 * from the borrower, releases the borrower's bindings, then re-enables the lender and strips the
 * suffix.
 */
using System;
using Core.TourModules.BinocularModule;
using UniRx;
using UnityEngine;

namespace DomainLayer.TourLauncher
{
    public static class BinocularSubSpectatorExtension
    {
        public static IDisposable Share(this BinocularSubSpectator @this, BinocularSubSpectator other)
        {
            // Disabling and renaming here are undone only by the returned disposable.
            @this.enabled = false;
            @this.name = $"{@this.name} (shared)";
            var disp = new CompositeDisposable();
            
            IDisposable eyedispose = other.SetEyes(@this.left, @this.right);
            IDisposable displaydispose = other.SetMainDisplay(@this.mainDisplayCam);

            disp.Add(eyedispose);
            disp.Add(displaydispose);
            
            // CreateWithState passes the collected bindings in as spec, so the lambda releases
            // exactly the two bindings made above.
            return Disposable.CreateWithState(disp, (CompositeDisposable spec) =>
            {
                // Unity objects compare equal to null once destroyed. If either spectator is gone,
                // disposal does nothing at all: the bindings stay in place and the lender stays
                // disabled.
                if (@this == null) return;
                if (other == null) return;

                // This spectator takes back its cameras before the other's bindings are released,
                // since releasing them clears the other's camera fields.
                @this.SetEyes(other.left, other.right);
                @this.SetMainDisplay(other.mainDisplayCam);
                spec.Dispose();
                @this.enabled = true;
                // Replace removes every occurrence of the suffix, so a name tagged twice is fully
                // restored.
                @this.name = @this.name.Replace(" (shared)", "");
            });
        }

        public static IDisposable Share(this BinocularSubSpectator @this, BinocularModule module)
        {
            @this.enabled = false;
            @this.name = $"{@this.name} (shared)";
            var disp = new CompositeDisposable();
            
            IDisposable eyedispose = module.SetEyesCameras(@this.left, @this.right);
            IDisposable displaydispose = module.SetMainDisplayCamera(@this.mainDisplayCam);

            disp.Add(eyedispose);
            disp.Add(displaydispose);
            
            return Disposable.CreateWithState(disp, (CompositeDisposable spec) =>
            {
                // Only the spectator is checked here. The module and its subspectator are read
                // without a check.
                if (@this == null) return;

                Debug.Log("Dispose");
                @this.SetEyes(module.subspectator.left, module.subspectator.right);
                @this.SetMainDisplay(module.subspectator.mainDisplayCam);
                // As above, the cameras are reassigned before the module's bindings are released.
                spec.Dispose();
                
                Debug.Log("Correct");
                @this.enabled = true;
                @this.name = @this.name.Replace(" (shared)", "");
            });
        }
    }
}
