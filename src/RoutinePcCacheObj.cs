/*
 * Wraps a RAPID routine as a cache entry and records whether it takes parameters.
 */
using System;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using String = System.String;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK
{
    public class RoutinePcCacheObj : CachePcObj, IRoutineCache
    {
        public RoutinePcCacheObj(Routine routine) : base(routine)
        {
            // Runs one block-scoped parameter search on the controller per routine, done once
            // here; HasParameters does not change afterwards.
            RapidSymbolSearchProperties searchProp =
                new RapidSymbolSearchProperties(SymbolSearchMethod.Block, SymbolTypes.Parameter);
            RapidSymbol[] parameters = routine.SearchRapidSymbol(searchProp, String.Empty, String.Empty);

            HasParameters = ((parameters != null) && (parameters.Length > 0));
        }

        public bool HasParameters { get; }
    }
}
