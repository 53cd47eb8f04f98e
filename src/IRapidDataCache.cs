/*
 * RAPID data entry that adds base data types, declared dimensions and an array flag.
 */
using System;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    public interface IRapidDataCache : ICacheObj
    {
        String[] BaseDataTypes { get; }

        int[] Dimensions { get; }

        Boolean IsArray { get; }
    }
}
