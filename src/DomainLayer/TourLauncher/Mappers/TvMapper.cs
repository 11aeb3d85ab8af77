/*
 * Holds a disposable container for TV manipulator mappings and releases it on Dispose, if one
 * exists.
 */
using Core;
using UniRx;
using UnityEngine;

namespace DomainLayer.TourLauncher.Mappers
{
    public class TvMapper : IMapper<ITourObject, ManipulatorTV>
    {
        private CompositeDisposable disposable;
        
        public void Dispose()
        {
            disposable?.Dispose();
        }   
    }
}
