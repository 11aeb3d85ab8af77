/*
 * Builds a tour's navigation graph from saved tour data. The constructor turns passway pairs into
 * an undirected adjacency map. It then creates a TourPoint for each enabled skybox, with that
 * skybox's neighbour ids, and copies the start skybox id and initial rotation. All values are
 * computed once and exposed as read-only properties.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.TourBuilder;
using DomainLayer.MetaControl.DataTypes;

namespace DomainLayer.TourLauncher.Providers
{
    /// <summary>
    ///     Провайдер, работающий с сохраненными ранее данными о туре.
    /// </summary>
    public class SimpleTourDetailsProvider : ITourDetailsProvider
    {
        private Tour tour;

        public TourPoint[] Points { get; }
        public int StartPointId { get; }

        public UnityEngine.Quaternion InitialRotation { get; }

        public SimpleTourDetailsProvider(Tour tour)
        {
            this.tour = tour;
            Points = VelvovexSkyboxToTourPoint(tour.data.skyboxes, MergePassways(tour.data.passways));
            StartPointId = tour.data.start.skybox;
            InitialRotation = tour.data.start.q.GetB();
        }

        /// <summary>
        /// Сопоставить Список Списков Пассивеев в словарь Индекс - Список зависимостей.
        /// </summary>
        public static Dictionary<int, List<int>> MergePassways(int[][] pass)
        {
            Dictionary<int, List<int>> passways = new Dictionary<int, List<int>>();
            
            // A tour without passways gives an empty map, so every point gets no neighbours.
            if(pass is null)
                return passways;
            
            // Each pair is an undirected link: [[1,2],[2,3]] gives {1:[2], 2:[1,3], 3:[2]}. Only
            // the first two elements are read, a pair shorter than two throws
            // IndexOutOfRangeException, and a repeated pair adds its ids again.
            foreach (var pair in pass)
            {
                int i = pair[0];
                int j = pair[1];
                
                if(!passways.ContainsKey(i))
                    passways.Add(i, new List<int>());
                passways[i].Add(j);

                if(!passways.ContainsKey(j))
                    passways.Add(j, new List<int>());
                passways[j].Add(i);
            }

            return passways;
        }
        
        public static TourPoint[] VelvovexSkyboxToTourPoint(
            Dictionary<string, TourData.Skybox> skyboxes,
            Dictionary<int, List<int>> passways)
        {
            return skyboxes
                   .Where(pair => !pair.Value.disabled)
                   .Select(pair =>
                   {
                       // Skybox keys must be integer strings; int.Parse throws FormatException
                       // otherwise. Neighbour lists keep ids of disabled skyboxes too.
                       int i = int.Parse(pair.Key);
                       int[] dep;
                       if (passways.ContainsKey(i))
                       {
                           dep = passways[i].ToArray();
                       }
                       else
                       {
                           // A skybox with no passways gets an empty neighbour array rather than
                           // null.
                           dep = new int[0];
                       }
                       var skybox = pair.Value;
                       return new TourPoint(skybox.q.GetA(), skybox.pos.Get(), 
                                            i, dep, 
                                            skybox.revision);
                   })
                   .ToArray();
        }
    }
}
