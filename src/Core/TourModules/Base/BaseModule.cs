/*
 * Declares the abstract base for modules that open and close views.
 */
namespace Core.TourModules.Base
{
    public abstract class BaseModule : ITransitable
    {
        public abstract void Close(BaseView currentView);
        public abstract void Open(BaseView view);
    }
}
