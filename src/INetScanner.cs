/*
 * Finds controllers: one scan call returns their caches, filtered by two flags.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    public interface INetScanner : IDisposable
    {
        List<IControllerCache> ScanControllers(Boolean includeRC, Boolean includeVC);
    }
}
