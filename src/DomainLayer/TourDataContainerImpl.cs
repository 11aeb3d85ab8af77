/*
 * Holds four observable collections: public and private estates, and public and private tours.
 * Each is created once per instance and never replaced, so subscribers stay attached as the
 * contents change.
 */
using DomainLayer.MetaControl.DataTypes;
using UniRx;

namespace DomainLayer {
    public class TourDataContainerImpl : ITourDataContainer {
        public ReactiveCollection<Estate> PublicEstates { get; } = new ReactiveCollection<Estate>();
        public ReactiveCollection<Tour> PublicTours { get; } = new ReactiveCollection<Tour>();
        public ReactiveCollection<Estate> PrivateEstates { get; } = new ReactiveCollection<Estate>();
        public ReactiveCollection<Tour> PrivateTours { get; } = new ReactiveCollection<Tour>();
    }
}
