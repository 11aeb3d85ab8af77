/*
 * Chooses a render state for a tour object and applies it. The parameterless BuildTour creates the
 * tour with the desktop render state. The overload reuses that same tour, so it has to be called
 * after the first one.
 */
namespace DefaultNamespace {
    using CoreOfBastards;
    using DomainLayer.MetaControl.DataTypes;
    using CoreOfBastards.Fabric;
    using CoreOfBastards.RenderStates;

    public class TourBuilder  {
        private TourObjectModuled tour;

        public void BuildTour() {
            tour = new TourObjectModuled();

            tour.RenderState(RenderStateConstructor.GetRenderState<RegularDesktopRender>());
        }

        public void BuildTour(TourData tourData, PlayerContext context) {
            RenderState state;

            // Every branch, including default, requests RegularDesktopRender, so the state applied
            // does not depend on context.
            switch (context) {
                case PlayerContext.Desktop:
                    state = RenderStateConstructor.GetRenderState<RegularDesktopRender>();
                    break;
                case PlayerContext.Mobile:
                    state = RenderStateConstructor.GetRenderState<RegularDesktopRender>();
                    break;
                case PlayerContext.VR:
                    state = RenderStateConstructor.GetRenderState<RegularDesktopRender>();
                    break;
                default:
                    state = RenderStateConstructor.GetRenderState<RegularDesktopRender>();
                    break;
            }

            tour.RenderState(state);
        }
    }
}
