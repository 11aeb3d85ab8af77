/*
 * Holds estates and tours as reactive collections. Host's sync waits for the tour count to change.
 */
using DomainLayer.MetaControl.DataTypes;
using UniRx;

namespace DomainLayer
{
    public interface ITourDataContainer
    {
        ReactiveCollection<Estate> PublicEstates { get; }
        ReactiveCollection<Tour> PublicTours { get; }
    }
}
