using CoreOfBastards.Modules.Base;

namespace CoreOfBastards.Modules.Interfaces
{
    /// <summary>
    /// The roles that the render states take their modules in.
    /// </summary>
    public interface ISpectator : IModule { }

    public interface IInputModel : IModule { }

    public interface IMeshProvider : IModule { }

    public interface IMaterialProvider : IModule { }

    public interface ICameraProvider : IModule { }

    public interface IPointController : IModule { }

    public interface ITourDataProvider : IModule { }

    public interface IResourceProvider : IModule { }
}
