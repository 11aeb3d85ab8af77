using System;

namespace DataAccessLayer
{
    /// <summary>
    /// Runs a limited number of works at once and tells each one's result.
    /// </summary>
    public interface IWorkManager<TIn, TOut>
    {
        bool IsAvailable { get; }
        IObservable<TOut> WorkIsDone { get; }
        bool AddWork(TIn work);
    }
}
