/*
 * Contract for one controller's cache: its identity properties, a connection-change event and
 * lookups that return bindable objects by task, module and data name. The lookups that return
 * lists give arrays of ICacheObj, so callers cast each element to the narrower interface they
 * need.
 */
using System;
using System.Net;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    /// <summary>
    /// The cache of one controller: its identity and the objects the designer binds to.
    /// </summary>
    public interface IControllerCache
    {
        event ConnectionChangedEventHandler ConnectionChanged;

        string Name { get; }

        string SystemName { get; }

        IPAddress IPAddress { get; }

        Boolean IsVirtual { get; }

        Version Version { get; }

        Boolean Available { get; }

        Guid SystemID { get; }

        Object SyncRoot { get; }

        /// <summary>
        /// The example calls Initialize once, right after the scan and before any Get call.
        /// </summary>
        void Initialize();

        void Refresh();

        ICacheObj[] GetSignals();

        ICacheObj[] GetTasks();

        ICacheObj[] GetModules(String taskName);

        /// <summary>
        /// Declared as ICacheObj[], and the example casts each element to IRapidDataCache.
        /// </summary>
        ICacheObj[] GetRapidData(String taskName, String moduleName);

        Boolean RapidDataExists(String taskName, String moduleName, String dataName);

        ICacheObj[] GetSharedRapidData(String taskName);

        ICacheObj[] GetRoutines(String taskName, String moduleName);

        Type GetSDKDataType(ICacheObj obj);

        ICacheObj[] GetMechanicalUnits();

        Boolean GetModuleCfg(String moduleName);
    }
}
