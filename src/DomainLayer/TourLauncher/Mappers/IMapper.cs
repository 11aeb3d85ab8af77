using System;

namespace DomainLayer.TourLauncher.Mappers
{
    /// <summary>
    /// Binds a source of input R onto a target T until disposed.
    /// </summary>
    public interface IMapper<T, R> : IDisposable
    {
    }
}
