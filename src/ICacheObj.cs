using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    /// <summary>
    /// One object of the controller cache that the designer binds to.
    /// </summary>
    public interface ICacheObj : IComparable
    {
        String Name { get; }

        String DataType { get; }

        IList<String> Filters { get; }
    }
}
