using System;
using System.Collections.Generic;

namespace DomainLayer.MetaControl
{
    /// <summary>
    /// Tells which destinations are new content to fetch and which are legacy.
    /// </summary>
    public interface IContentChangingNotificator
    {
        IObservable<IEnumerable<string>> NewContentNotification { get; }
        IObservable<IEnumerable<string>> LegacyContentNotification { get; }
    }
}
