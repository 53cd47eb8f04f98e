/*
 * Wraps one controller SDK object as a cache entry named after it, with no data type or filters,
 * sortable by name.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK
{
    public class CachePcObj : ICacheObj
    {
        public SDKControllerBoundBase Tag;

        public CachePcObj(SDKControllerBoundBase tag)
        {
            Tag = tag;
        }

        public String Name => Tag.Name;

        public String DataType => String.Empty;

        /// <summary>
        /// A new empty list is built on every call, so anything a caller adds to it is lost.
        /// </summary>
        public IList<String> Filters => new List<String>();

        public int CompareTo(object obj)
        {
            if (obj is CachePcObj)
            {
                CachePcObj cacheObj = (CachePcObj) obj;
                return String.Compare(Name, cacheObj.Name, StringComparison.Ordinal);
            }
            throw new ArgumentException("Object is not CachePCObj");
        }
    }
}
