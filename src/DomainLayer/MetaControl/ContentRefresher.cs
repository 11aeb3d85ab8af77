/*
 * Reacts to content-change notifications. Each batch of new content names is counted, and each
 * name is requested as raw bytes at normal priority. Legacy content is only counted and logged.
 * The running totals in newCount and legacyCount only grow here. Subscriptions start in
 * Constructor, which Zenject calls after the fields are injected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DataAccessLayer.Caching.CacheCleaner;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.SimpleAssetAccessor;
using UniRx;
using UnityEngine;
using Zenject;

namespace DomainLayer.MetaControl {
    public class ContentRefresher {
        [Inject] private IContentChangingNotificator notificator;
        [Inject] private ISimpleAssetAccessor accessor;
        [Inject] private ICacheCleaner cleaner;
        private int newCount = 0;
        private int legacyCount = 0;
        [Inject]
        public void Constructor() {
            notificator.NewContentNotification.Subscribe(AddEstates);
            notificator.LegacyContentNotification.Subscribe(UpdateEstates);
        }
        private void AddEstates(IEnumerable<string> enumerable) {
            if (enumerable == null)
                return;
            // Count() walks the sequence once and the foreach walks it again, so a lazily built
            // sequence is enumerated twice.
            var count = enumerable.Count();
            if (count == 0)
                return;
            newCount += count;
            Debug.Log($" N + {count} = {newCount}");
            var requests = 0; 
            foreach (var estate in enumerable) {
                requests++;
                // Subscribing with no handler starts the load and ignores its result.
                accessor.GetAsset<byte[]>(estate, SimplePriority.Normal).Subscribe();
            }
            Debug.Log($"Запрошено {requests} ассетов");
        }
        private void UpdateEstates(IEnumerable<string> enumerable) {
            if (enumerable == null)
                return;
            var count = enumerable.Count();
            if (count == 0)
                return;
            legacyCount += count;
            Debug.Log($" L + {count} = {legacyCount}");
        }
    }
}
