/*
 * Turns a request description into a typed asset. The request goes to the injected request
 * handler. Each raw result it emits is either passed on as a failure, keeping its status code and
 * message, or handed to the injected extractor to build an asset of type T. Requests with an empty
 * destination never reach the handler and are answered at once with EmptyDestination. Priority
 * changes and clearing go straight through to the handler.
 */
using System;
using DataAccessLayer;
using DomainLayer.DirectAssetAccessor.Extractors;
using UniRx;
using UnityEngine;
using Zenject;

namespace DomainLayer.DirectAssetAccessor
{
    /// <inheritdoc cref="IDirectAssetAccessor"/>
    /// <remarks>
    /// Middle man in getting resources. It is: Change flow. Supervising.
    /// </remarks>
    /// <seealso cref="IDomainIntegrationTestRunner.RunTestDirectAssetAccessor"/>
    public class DirectAssetAccessorImpl : IDirectAssetAccessor
    {
        /// <summary>
        /// <see cref="IAccessRequestHandler"/>
        /// </summary>
        [Inject]
        private IAccessRequestHandler requestHandler;
        /// <summary>
        /// <see cref="IAssetExtractor"/>
        /// </summary>
        [Inject]
        private IAssetExtractor extractor;

        public IObservable<AssetAccessResult<T>> GetAsset<T>(RequestDescription request, int priority)
        {
            Debug.Log($"DAA Request: {request.ToString()}");
            if (!string.IsNullOrEmpty(request.Destination))
                return requestHandler
                    .PushRequest(request, priority)
                    .Select(result =>
                    {
                        Debug.Log($"DAA Response:\n{result.ToString()}");

                        // A failed load skips extraction entirely, so the extractor only ever sees
                        // bytes from a successful result.
                        if (!result.Success)
                            return new AssetAccessResult<T>
                                {StatusCode = result.StatusCode, Message = result.Message};
                        // Heavy work are going here
                        string message = null;
                        // Extraction runs in the Select callback, once per emitted result for each
                        // subscriber. The message starts as null, and the extractor fills it only
                        // on some failures.
                        var asset = extractor.Extract<T>(result.Raw, out int code, ref message);
                        // On success, Message stays null; on any other code, Asset stays at
                        // default(T).
                        return code == Code.Success
                            ? new AssetAccessResult<T> {StatusCode = Code.Success, Asset = asset}
                            : new AssetAccessResult<T> {StatusCode = code, Message = message};
                    });
            else
            {
                var result = new AssetAccessResult<T> {StatusCode = Code.EmptyDestination};

                Debug.Log($"DAA Response: {result.ToString()}");

                return Observable.Return(result);
            }
        }

        public bool ChangePriority(RequestDescription request, int priority)
        {
            return requestHandler.ChangePriority(request, priority);
        }

        public void Clear()
        {
            requestHandler.Clear();
        }
    }
}
