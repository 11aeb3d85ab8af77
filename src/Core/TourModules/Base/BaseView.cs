/*
 * Declares an empty abstract view and three concrete view kinds that derive from it.
 */
namespace Core.TourModules.Base
{
    public abstract class BaseView
    {
    }

    public class RegulserView : BaseView
    {
    }

    public class CardboardView : BaseView
    {
    }

    public class DaydreamView : BaseView
    {
    }
}
