/*
 * Routine entry that also tells whether the routine takes parameters.
 */
namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    public interface IRoutineCache : ICacheObj
    {
        bool HasParameters { get; }
    }
}
