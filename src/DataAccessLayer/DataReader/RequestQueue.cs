/*
 * Puts a throttle in front of a work manager. A request goes straight to the manager only when the
 * manager has a free slot and nothing is waiting; otherwise it waits in an injected priority
 * queue. Each completion on the manager's shared WorkIsDone stream pulls at most one waiting
 * request and hands it over. Callers get their own result by filtering that same stream for the
 * first result whose destination matches theirs. Waiting requests only move once Constructor has
 * subscribed, after injection.
 */
using UnityEngine;
using UniRx;
using Zenject;
using Priority_Queue;
using System;

namespace DataAccessLayer.DataReader
{
    /// <inheritdoc cref="IAccessRequestHandler"/>
    public class RequestQueue : IAccessRequestHandler
    {
        /// <summary>
        /// Convert destinations to URI web and local resourses.
        /// </summary>
        [Inject]
        private IDestinationConverter converter;
        /// <summary>
        /// <see cref="LoadingManager.AddWork(RequestDescription)"/>
        /// </summary>
        [Inject]
        private IWorkManager<RequestDescription, RequestResult> manager;
        /// <summary>
        /// Architecture of priority queue for storring requests <see cref="RequestDescription"/>
        /// </summary>
        [Inject]
        private SimplePriorityQueue<RequestDescription, int> queue;
        /// <summary>
        /// Is queue empty
        /// </summary>
        private bool IsQueueEmpty => queue.Count < 1;
        /// <summary>
        /// Constructor for Zenject initialization.
        /// </summary>
        [Inject]
        public void Constructor()
        {
            // Runs once per finished work item, so the queue drains one request per completion
            // rather than refilling every free slot at once.
            manager.WorkIsDone.Subscribe(any =>
            {
                if (IsQueueEmpty)
                    return;
                RequestDescription nextRequest = queue.Dequeue();
                var successfulWorkRun = manager.AddWork(nextRequest);
                if (!successfulWorkRun)
                    queue.Enqueue(nextRequest, default);
            });
        }
        /// <inheritdoc cref="IAccessRequestHandler.PushRequest(RequestDescription, int)"/>
        public IObservable<RequestResult> PushRequest(RequestDescription description, int priority)
        {
            if (string.IsNullOrEmpty(description.Destination))
            {
                // An empty destination is answered at once without touching the queue or the
                // manager, and the result carries no Destination.
                RequestResult result = new RequestResult { StatusCode = Code.EmptyDestination };
                return Observable.Return(result);
            }
            
            // The queue must also be empty, so a new request cannot overtake requests that are
            // already waiting.
            if (manager.IsAvailable && IsQueueEmpty)
                manager.AddWork(description);
            else
                queue.Enqueue(description, priority);

            // Matching is by converter.Compare on destinations, so two pending requests for
            // equivalent destinations both resolve on the first matching result.
            return GetObservableForRequestDestination(description.Destination);
        }
        /// <inheritdoc cref="IAccessRequestHandler.ChangePriority(RequestDescription, int)"/>
        public bool ChangePriority(RequestDescription description, int priority)
        {
            // Returns false when the queue holds no matching entry, for example once the request
            // has already been handed to the manager.
            return queue.TryUpdatePriority(description, priority);
        }
        /// <inheritdoc cref="IAccessRequestHandler.Clear"/>
        public void Clear()
        {
            // Drops only waiting requests; work already passed to the manager still runs and
            // publishes its result.
            queue.Clear();
        }

        /// <inheritdoc cref="IAccessRequestHandler.GetObservableForRequestDestination(string)"/>
        public IObservable<RequestResult> GetObservableForRequestDestination(string destination)
        {
            return manager.WorkIsDone
                            .First(result => converter.Compare(result.Destination, destination));
        }

    }
}
