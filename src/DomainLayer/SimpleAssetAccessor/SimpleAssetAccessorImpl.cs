/*
 * Lets callers fetch an asset by destination string alone. It wraps the string in a request
 * description and casts the simple priority enum to its integer value before delegating to the
 * direct accessor. Every response is logged as it passes through.
 */
using System;
using DomainLayer.SimpleAssetAccessor;
using DomainLayer.DirectAssetAccessor;
using DataAccessLayer;
using Zenject;
using UnityEngine;
using UniRx;

namespace DomainLayer.SimpleAssetAccessor
{
    /// <inheritdoc cref="ISimpleAssetAccessor"/>
    /// <remarks>
    /// Secretary. Simplifies the process of resource retrieval.
    /// </remarks>
    /// <seealso cref="IDomainIntegrationTestRunner.RunTestSimpleAssetAccessor"/>
    public class SimpleAssetAccessorImpl : ISimpleAssetAccessor
    {
        /// <inheritdoc cref="IDirectAssetAccessor"/>
        [Inject]
        private IDirectAssetAccessor direct;
        /// <inheritdoc cref="ISimpleAssetAccessor.GetAsset{T}(string, SimplePriority)"/>
        public IObservable<AssetAccessResult<T>> GetAsset<T>(string destination, SimplePriority priority = SimplePriority.Normal)
        {
            Debug.Log($"SAA Request: {destination}");

            // Force is not set, so the request carries that enum's default value.
            var loadedAsset = direct.GetAsset<T>(new RequestDescription{Destination = destination}, (int)priority);

            return loadedAsset.Do(result =>
            {
                Debug.Log($"SAA Response: {result.ToString()}");
            });

        }

        /// <summary>
        /// T is unused here. A new description is built from the destination alone, so it finds a
        /// queued request only if the queue treats the two descriptions as equal.
        /// </summary>
        public bool ChangePriority<T>(string destination, SimplePriority priority)
        {
            return direct.ChangePriority(new RequestDescription{Destination = destination}, (int)priority);
        }

    }
}
