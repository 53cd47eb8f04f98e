using System;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    /// <summary>
    /// One RAPID data type and the SDK type that holds its values.
    /// </summary>
    public interface ITypeWrap
    {
        string Name { get; }

        Type SDKType { get; }

        string RapidType { get; }

        string[] ComponentsName { get; }

        ITypeWrap GetComponentType(string name);

        object CreateObject(string value);
    }
}
