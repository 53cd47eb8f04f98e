/*
 * Mechanical unit entry that adds a TCP robot flag and a task name.
 */
namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    public interface IMechUnitCacheObj : ICacheObj
    {
        bool IsTcpRobot { get; }

        string Task { get; }
    }
}
