/*
 * Writes request results to local cache files on pool threads, with a cap on concurrent writes.
 * CacheQueue.Cache hands each result to CacheWritingManager, and when the manager refuses, the
 * result waits in a first-in, first-out queue. The manager counts writes in flight, runs each
 * Write through Observable.Start and reports the path, or an empty string, on WorkIsDone. Its own
 * subscription lowers the count, then CacheQueue's subscription passes on the oldest waiting
 * result.
 */
using System;
using System.IO;
using UniRx;
using UnityEngine;
using Zenject;
using System.Collections.Generic;

namespace DataAccessLayer.Caching.CacheWriter
{
    public class CacheQueue : ICacher
    {

        [Inject]
        private IWorkManager<RequestResult, string> manager;

        [Inject]
        private readonly Queue<RequestResult> queue;

        [Inject]
        public void Constructor()
        {
            // Each completed write frees a slot, which is given to the oldest queued result. Writes
            // complete on pool threads, so the queue is only touched under its lock, and a result
            // leaves it only once the manager has taken it.
            manager.WorkIsDone.Subscribe(
                any =>
                {
                    lock (queue)
                    {
                        if (!IsQueueEmpty && manager.AddWork(queue.Peek()))
                        {
                            queue.Dequeue();
                        }
                    }
                });
        }

        public void Cache(RequestResult result)
        {
            // The lock covers AddWork and Enqueue together. Without it, a completion could find
            // the queue empty just before this result is added, and the result would then wait for
            // a later completion.
            lock (queue)
            {
                if (!manager.AddWork(result))
                {
                    queue.Enqueue(result);
                }
            }
        }

        private bool IsQueueEmpty => queue.Count < 1;
    }

    public class CacheWritingManager : IWorkManager<RequestResult, string>
    {
        [Inject]
        private IDestinationConverter converter;

        private const int maxInWork = 3;

        private int alreadyInWork = 0;
        // Writes end on pool threads while new ones are added, so the count changes under a lock.
        private readonly object inWorkLock = new object();

        /// <summary>
        /// Checked before the increment, so with maxInWork 3 a fourth write is still accepted when
        /// three are in flight.
        /// </summary>
        public bool IsAvailable => alreadyInWork <= maxInWork;

        public IObservable<string> WorkIsDone => workIsDone;

        private readonly ReactiveCommand<string> workIsDone = new ReactiveCommand<string>();

        public CacheWritingManager()
        {
            // Subscribed in the constructor, before any other subscriber, so the slot is freed
            // before CacheQueue retries. The guard keeps the count from going below zero.
            WorkIsDone.Subscribe(any =>
            {
                lock (inWorkLock)
                    if (alreadyInWork > 0)
                        alreadyInWork--;
            });
        }

        public bool AddWork(RequestResult result)
        {
            lock (inWorkLock)
            {
                if (!IsAvailable) return false;

                alreadyInWork++;
            }
            var observable = WorkAsObservable(result);
            observable.Subscribe(s => workIsDone.Execute(s));
            return true;
        }

        private string WorkAsBlockingCode(RequestResult result)
        {
            return Write(result);
        }

        private IObservable<string> WorkAsObservable(RequestResult result)
            => Observable.Start(() => Write(result));

        /// <summary>
        /// An existing file is deleted before it is rewritten, and a missing directory is created.
        /// Any exception, including a null path reaching File.Create, is logged and returns an
        /// empty string, so WorkIsDone still fires and the slot is freed.
        /// </summary>
        private string Write(RequestResult result)
        {
            string local = converter.ToLocal(result.Destination);
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(local)))
                {
                    if (File.Exists(local))
                        File.Delete(local);
                }
                else
                {
                    if(local!=null)
                        Directory.CreateDirectory(Path.GetDirectoryName(local));
                }
                using (var file = File.Create(local))
                    file.Write(result.Raw, 0, result.Raw.Length);
            }
            catch (System.Exception e)
            {
                Debug.Log($"Exception while writing cache: {e.Source}, {e.Message}, {e.StackTrace}");
                return string.Empty;
            }

            return local;
        }
    }
}
