using System;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    /// <summary>
    /// Gives the RAPID data types, as wraps of their SDK types.
    /// </summary>
    public interface ITypeProvider
    {
        ITypeWrap GetTypeWrap(Type type);

        ITypeWrap GetTypeWrap(IControllerCache controller, string dataType);

        ITypeWrap[] GetBuiltInTypes();

        ITypeWrap[] GetControllerTypes(IControllerCache controller, string rapidScope);
    }
}
