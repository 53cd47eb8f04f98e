/*
 * Signal entry that declares nothing beyond ICacheObj's name, data type and filters.
 */
namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    public interface ISignalCache : ICacheObj
    {
    }
}
