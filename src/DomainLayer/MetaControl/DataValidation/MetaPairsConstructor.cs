/*
 * Matches two arrays of records by key into (first, second) pairs, with a default value standing
 * for a missing side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DomainLayer.MetaControl.DataValidation
{
    public static class MetaPairsConstructor
    {
        public static List<Tuple<T, T>> Construct<T>(T[] firstArray, T[] secondArray) where T : IMetaStruct
        {
            var tuples = new List<Tuple<T, T>>();
            // Each non-default first item is paired with the first second item of equal key, or
            // default, then unmatched non-default second items get a default partner: first ids
            // [1, 2] and second [2, 3] give (1, -), (2, 2), (-, 3).
            if (firstArray != null && secondArray != null)
            {
                tuples.AddRange(firstArray.Where(item => !item.IsDefault())
                    .Select(item => new
                        {item, pairItem = secondArray.FirstOrDefault(strct => strct.SameKeyField(item))})
                    .Select(a => new Tuple<T, T>(a.item, a.pairItem)));
                tuples.AddRange(secondArray.Where(item => !item.IsDefault()).Where(item =>
                        !firstArray.Any(strct => strct.SameKeyField(item)))
                    .Select(item => new Tuple<T, T>(default, item)));
                return tuples;
            }
            // With only one array present, every item is paired, default ones included.
            if (firstArray != null)
            {
                tuples.AddRange(firstArray.Select(item => new Tuple<T, T>(item, default)));
                return tuples;
            }
            if (secondArray != null)
            {
                tuples.AddRange(secondArray.Select(item => new Tuple<T, T>(default, item)));
                return tuples;
            }
            Debug.Log("Оба набора входных данных == null!");
            return tuples;
        }
    }
}
