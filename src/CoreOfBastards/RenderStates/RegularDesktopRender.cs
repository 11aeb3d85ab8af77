/*
 * Render state that keeps the spectator module, input, mesh, material and camera providers, plus
 * the point, tour data and asset providers given to its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreOfBastards.Modules;
using CoreOfBastards.Modules.Base;
using CoreOfBastards.Modules.Interfaces;

namespace CoreOfBastards.RenderStates
{
    public class RegularDesktopRender : RenderState
    {
        public RegularModule Spectator { get; }
        public IInputModel Input { get; }
        public IMeshProvider Meshes { get; }
        public IMaterialProvider Materials { get; }
        public ICameraProvider Cameras { get; }
        public IPointController PointController { get; }
        public ITourDataProvider TourData { get; }
        public IResourceProvider AssetsProvider { get; }

        /// <summary>
        /// Returns the concrete runtime types of Spectator and Input, not their declared types.
        /// </summary>
        public List<Type> RequeredModules()
        {
            //Get necessary modules
            var list = new List<Type>
            {
                Spectator.GetType(),
                Input.GetType(),
            };

            return list;
        }

        public RegularDesktopRender(RegularModule spectator, IInputModel input, IMeshProvider meshes,
            IMaterialProvider materials, ICameraProvider cameras, 
            IPointController pointController, ITourDataProvider tourData,
            IResourceProvider assets)
        {
            Spectator = spectator;
            Input = input;
            Meshes = meshes;
            Materials = materials;
            Cameras = cameras;
            PointController = pointController;
            TourData = tourData;
            AssetsProvider = assets;
        }

        /// <summary>
        /// Lists only these five modules, in this order, so RenderState.GetModule finds none of
        /// PointController, TourData or AssetsProvider. Each call builds a new list.
        /// </summary>
        public override List<IModule> GetModuleList()
            => new IModule[]
            {
                Spectator, Input, Meshes, Materials, Cameras
            }.ToList();
    }
}
