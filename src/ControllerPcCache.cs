/*
 * Serves one controller's RAPID tasks, modules, data, routines, I/O signals and mechanical units
 * as cache entries. Each list is fetched from the SDK on first request and kept under a string key
 * until Refresh clears everything. Initialize must run before any lookup, and CheckInit enforces
 * this. Lookups chain downward: routines and module data resolve their module through GetModules,
 * which resolves the task through GetTasks, so one call can fill several keys. All cache reads and
 * writes happen under _refObj, which callers can also take via SyncRoot, while the download
 * members work directly on the controller's file system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using MechanicalUnit = DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnit;
using String = System.String;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK
{
    public class ControllerPcCache : IControllerCache, IDisposable, IControllerDownload
    {
        /// <summary>
        /// Monitor for every cache access and for connection-change dispatch; it is reentrant,
        /// which lets GetModule call GetModules while already holding it.
        /// </summary>
        private readonly object _refObj; // for locking purposes
        private readonly ControllerInfo _ctrlInfo;
        private Controller _controller;
        /// <summary>
        /// Set only by connection events and cleared by Dispose; while false, the identity
        /// properties report discovery info instead of asking the controller.
        /// </summary>
        private Boolean _connected;
        private Boolean _isDisposed;
        /// <summary>
        /// Fixed options for GetSharedRapidData: persistent symbols only, searched by scope without
        /// recursion.
        /// </summary>
        private readonly RapidSymbolSearchProperties _searchProperties;
        private readonly List<string> _supportedDataTypes;
        /// <summary>
        /// Looked up once by reflection, including non-public members, and used by
        /// RapidDataCachePcObj to read a symbol's type and its array dimensions.
        /// </summary>
        internal static readonly PropertyInfo PiTypeBlockUrl;
        internal static readonly MethodInfo MiGetArrayDimensions;

        /// <summary>
        /// Maps keys such as "&lt;controller name&gt;/RAPID/&lt;task&gt;/CHILD_MODULES" to fetched
        /// lists; an entry stays until Refresh, so changes on the controller are not seen before
        /// then.
        /// </summary>
        private readonly Dictionary<string, List<ICacheObj>> _cacheData = new Dictionary<string, List<ICacheObj>>();
        /// <summary>
        /// Reused by GetRapidData, which overwrites its scope flags on each fill while Types keeps
        /// the value set in the constructor, so it must only be touched under the lock.
        /// </summary>
        private readonly RapidSymbolSearchProperties _searchProps = new RapidSymbolSearchProperties();
        public ControllerPcCache(ControllerInfo info)
        {
            _supportedDataTypes = new List<string>();
            _refObj = new object();
            _ctrlInfo = info;
            _searchProps.Types = SymbolTypes.Constant | SymbolTypes.Persistent;
            _searchProperties = new RapidSymbolSearchProperties
                                    {
                                        Recursive = false,
                                        SearchMethod = SymbolSearchMethod.Scope,
                                        Types = SymbolTypes.Persistent,
                                        InUse = false,
                                        LocalSymbols = false,
                                        GlobalSymbols = false
                                    };
            // RAPID type names that GetSharedRapidData searches for, one search per name, in this
            // order.
            _supportedDataTypes.Add("string");
            _supportedDataTypes.Add("num");
            _supportedDataTypes.Add("dnum");
            _supportedDataTypes.Add("bool");
            _supportedDataTypes.Add("confdata");
            _supportedDataTypes.Add("extjoint");
            _supportedDataTypes.Add("jointtarget");
            _supportedDataTypes.Add("loaddata");
            _supportedDataTypes.Add("orient");
            _supportedDataTypes.Add("pos");
            _supportedDataTypes.Add("pose");
            _supportedDataTypes.Add("robjoint");
            _supportedDataTypes.Add("robtarget");
            _supportedDataTypes.Add("tooldata");
            _supportedDataTypes.Add("wobjdata");
            _connected = false;
            _isDisposed = false;
        }

        static ControllerPcCache()
        {
            PiTypeBlockUrl =
                typeof(RapidSymbol).GetProperty("TypeBlockUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            MiGetArrayDimensions =
                typeof(RapidSymbol).GetMethod("GetArrayDimensions", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Returns a copy of the cached list, so callers can't change the cache through the array;
        /// null means the key has not been filled since the last Refresh.
        /// </summary>
        private ICacheObj[] GetData(String key)
        {
            if (_cacheData.ContainsKey(key))
            {
                return _cacheData[key].ToArray();
            }
            return null;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key; each caller registers only after GetData
        /// returned null under the same lock.
        /// </summary>
        private void RegisterData(String key, List<ICacheObj> data)
        {
            _cacheData.Add(key, data);
        }

        /// <summary>
        /// Throws until Initialize has created the controller, and again after Dispose. The
        /// discarded State read is a call on the controller, so anything it throws reaches the
        /// caller first.
        /// </summary>
        private void CheckInit()
        {
            if (_controller == null)
            {
                throw new InvalidOperationException("In order to access this method, user must have initialized the object");
            }
            _ = _controller.State;
        }

        #region Controller_ConnectionChanged

        /// <summary>
        /// Raised by the SDK; re-raises ConnectionChanged by posting to a hidden control created on
        /// this thread and pumping messages until the handler finishes or Dispose sets _isDisposed.
        /// The lock is held throughout, so other cache calls wait, and _connected changes only
        /// afterwards, so handlers still see the previous state through Name and the other
        /// properties.
        /// </summary>
        private void Controller_ConnectionChanged(Object sender, DRAVEVIO.Robotics.Controllers.ConnectionChangedEventArgs e)
        {
            lock (_refObj)
            {
                if (ConnectionChanged != null)
                {
                    using (System.Windows.Forms.Control doInvoke = new System.Windows.Forms.Control())
                    {
                        doInvoke.CreateControl();
                        lock (doInvoke)
                        {
                            IAsyncResult result = doInvoke.BeginInvoke(new ConnectionChangedEventHandler(OnConnectionChanged), new object[] { this, new ConnectionChangedEventArgs(e.Connected) });

                            while (!result.IsCompleted && !_isDisposed)
                                System.Windows.Forms.Application.DoEvents();

                            if (!result.IsCompleted)
                                doInvoke.EndInvoke(result);
                        }
                    }
                }
                _connected = e.Connected;
            }
        }

        private void OnConnectionChanged(Object sender, ConnectionChangedEventArgs e)
        {
            ConnectionChanged?.Invoke(sender, e);
        }

        #endregion Controller_ConnectionChanged

        #region IControllerCache implementation

        public event ConnectionChangedEventHandler ConnectionChanged;

        /// <summary>
        /// Unhooks the SDK event, disposes and drops the controller, after which CheckInit throws.
        /// _isDisposed also releases any thread still pumping in Controller_ConnectionChanged.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            if (_controller != null)
            {
                _controller.ConnectionChanged -= Controller_ConnectionChanged;
                _controller.Dispose();
                _controller = null;
                _connected = false;
            }
        }

        /// <summary>
        /// Returns the live name when connected; when not connected, or if the live read throws, it
        /// returns the name from discovery. SystemName, IPAddress, IsVirtual and Version below
        /// follow the same pattern.
        /// </summary>
        public string Name
        {
            get
            {
                String name = _ctrlInfo.ControllerName;

                try
                {
                    if (_connected)
                    {
                        name = _controller.Name;
                    }
                }
                catch (Exception)
                {
                }

                return name;
            }
        }

        public string SystemName
        {
            get
            {
                String name = _ctrlInfo.SystemName;

                try
                {
                    if (_connected)
                    {
                        name = _controller.SystemName;
                    }
                }
                catch (Exception)
                {
                }

                return name;
            }
        }

        public IPAddress IPAddress
        {
            get
            {
                IPAddress ip = _ctrlInfo.IPAddress;

                try
                {
                    if (_connected)
                    {
                        ip = _controller.IPAddress;
                    }
                }
                catch (Exception)
                {
                }

                return ip;
            }
        }

        public Boolean IsVirtual
        {
            get
            {
                Boolean isVirtual = _ctrlInfo.IsVirtual;

                try
                {
                    if (_connected)
                    {
                        isVirtual = _controller.IsVirtual;
                    }
                }
                catch (Exception)
                {
                }

                return isVirtual;
            }
        }

        public Version Version
        {
            get
            {
                Version version = _ctrlInfo.Version;

                try
                {
                    if (_connected)
                    {
                        // Uses the RobotWare version when connected.
                        version = _controller.RobotWare.Version;
                    }
                }
                catch (Exception)
                {
                }

                return version;
            }
        }

        /// <summary>
        /// Taken from discovery info, not from the live connection.
        /// </summary>
        public Boolean Available => _ctrlInfo.Availability == Availability.Available;

        public Guid SystemID => _ctrlInfo.SystemId;

        /// <summary>
        /// Exposes the same lock the cache uses, so callers can hold it across several lookups.
        /// </summary>
        public Object SyncRoot => _refObj;

        /// <summary>
        /// Creates the controller and subscribes to its connection events; later calls do nothing
        /// while a controller exists.
        /// </summary>
        public void Initialize()
        {
            if (_controller == null)
            {
                _controller = new Controller(_ctrlInfo);
                _controller.ConnectionChanged += Controller_ConnectionChanged;
            }
        }

        /// <summary>
        /// Drops every cached list for all keys; the next lookup fetches from the controller again.
        /// </summary>
        public void Refresh()
        {
            lock (_refObj)
            {
                _cacheData.Clear();
            }
        }

        /// <summary>
        /// Adds one entry per signal matching the filter, tagging it with that filter and marking
        /// it common when it is also in the common signal set.
        /// </summary>
        private void IncludeSignals(List<ICacheObj> cacheData, SignalCollection commonSignals, IOFilterTypes filter)
        {
            foreach (Signal signal in _controller.IOSystem.GetSignals(filter))
            {
                cacheData.Add(new SignalPcObj(signal, commonSignals.Contains(signal), filter));
            }
        }

        public ICacheObj[] GetSignals()
        {
            lock (_refObj)
            {
                CheckInit();

                // The key holds the live controller name, so entries for different controller
                // names stay apart.
                String key = $"{_controller.Name}/SIGNALS";
                ICacheObj[] data = GetData(key);

                if (data == null)
                {
                    List<ICacheObj> cacheData = new List<ICacheObj>();
                    // Fetched once and shared by all six passes for the membership checks.
                    SignalCollection commonSignals = _controller.IOSystem.GetSignals(IOFilterTypes.Common);
                    // The passes fix the order: digital inputs, digital outputs, group inputs,
                    // group outputs, analog inputs, analog outputs.
                    IncludeSignals(cacheData, commonSignals, IOFilterTypes.Input | IOFilterTypes.Digital);
                    IncludeSignals(cacheData, commonSignals, IOFilterTypes.Output | IOFilterTypes.Digital);
                    IncludeSignals(cacheData, commonSignals, IOFilterTypes.Input | IOFilterTypes.Group);
                    IncludeSignals(cacheData, commonSignals, IOFilterTypes.Output | IOFilterTypes.Group);
                    IncludeSignals(cacheData, commonSignals, IOFilterTypes.Input | IOFilterTypes.Analog);
                    IncludeSignals(cacheData, commonSignals, IOFilterTypes.Output | IOFilterTypes.Analog);
                    RegisterData(key, cacheData);
                    data = cacheData.ToArray();
                }
                return data;
            }
        }

        public ICacheObj[] GetTasks()
        {
            lock (_refObj)
            {
                CheckInit();

                String key = $"{_controller.Name}/RAPID/CHILDS_TASK";
                ICacheObj[] data = GetData(key);

                if (data == null)
                {
                    // Tasks keep the controller's order and are not sorted, unlike modules.
                    List<ICacheObj> cacheData = _controller.Rapid.GetTasks().Select(t => new CachePcObj(t)).Cast<ICacheObj>().ToList();
                    RegisterData(key, cacheData);
                    data = cacheData.ToArray();
                }

                return data;
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name over the cached tasks, filling them first if
        /// needed; no match throws RapidModuleNotFoundException with the task name.
        /// </summary>
        private ICacheObj GetTask(String taskName)
        {
            lock (_refObj)
            {
                foreach (ICacheObj obj in GetTasks())
                {
                    if (obj.Name == taskName)
                    {
                        return obj;
                    }
                }

                throw new RapidModuleNotFoundException(taskName);
            }
        }

        public ICacheObj[] GetModules(String taskName)
        {
            lock (_refObj)
            {
                CheckInit();

                String key = $"{_controller.Name}/RAPID/{taskName}/CHILD_MODULES";
                ICacheObj[] data = GetData(key);

                if (data == null)
                {
                    // Resolves the task through GetTask, which throws for an unknown name, then
                    // wraps each module.
                    List<ICacheObj> cacheData = ((Task) ((CachePcObj) GetTask(taskName)).Tag).GetModules().Select(module => new CachePcObj(module)).Cast<ICacheObj>()
                        .ToList();
                    // Sorted by CachePcObj.CompareTo, an ordinal name comparison, so "Base" comes
                    // before "main".
                    cacheData.Sort();

                    RegisterData(key, cacheData);
                    data = cacheData.ToArray();
                }

                return data;
            }
        }

        private ICacheObj GetModule(String taskName, String moduleName)
        {
            lock (_refObj)
            {
                foreach (ICacheObj obj in GetModules(taskName))
                {
                    if (obj.Name == moduleName)
                    {
                        return obj;
                    }
                }

                throw new RapidModuleNotFoundException(moduleName);
            }
        }

        public ICacheObj[] GetRapidData(String taskName, String moduleName)
        {
            lock (_refObj)
            {
                CheckInit();

                String key = $"{_controller.Name}/RAPID/{taskName}";
                // An empty moduleName gives a task-level key such as
                // "<ctrl>/RAPID/T1/CHILD_RAPIDDATAS", kept apart from any module's list.
                key = moduleName != String.Empty ? $"{key}/{moduleName}/CHILD_RAPIDDATAS" : $"{key}/CHILD_RAPIDDATAS";

                ICacheObj[] data = GetData(key);

                if (data == null)
                {
                    CachePcObj cachePcObj;

                    // A module name takes precedence; with only a task name the task is searched,
                    // and with neither the call throws. Lookup failures from GetModule or GetTask
                    // propagate.
                    if (moduleName != String.Empty)
                    {
                        cachePcObj = (CachePcObj) GetModule(taskName, moduleName);
                    }
                    else if (taskName != String.Empty)
                    {
                        cachePcObj = (CachePcObj) GetTask(taskName);
                    }
                    else
                    {
                        throw new ArgumentNullException("taskName");
                    }

                    // Block search of the chosen symbol without recursion, always including global
                    // symbols; local symbols are included only for a task-level search. Types
                    // stays constant and persistent from the constructor.
                    _searchProps.GlobalSymbols = true;
                    _searchProps.LocalSymbols = moduleName == String.Empty;
                    _searchProps.Recursive = false;
                    _searchProps.SearchMethod = SymbolSearchMethod.Block;

                    List<ICacheObj> cacheData =
                        ((IRapidSymbol) cachePcObj.Tag).SearchRapidSymbol(_searchProps, string.Empty, String.Empty)
                            .Select(symbol => new RapidDataCachePcObj(symbol)).Cast<ICacheObj>().ToList();

                    RegisterData(key, cacheData);
                    data = cacheData.ToArray();
                }

                return data;
            }
        }

        public Boolean RapidDataExists(String taskName, String moduleName, String dataName)
        {
            lock (_refObj)
            {
                CheckInit();

                try
                {
                    // Any exception from the lookup counts as absent, so an unknown task or module
                    // gives false rather than throwing; a missing controller still throws from
                    // CheckInit.
                    return _controller.Rapid.GetRapidData(taskName, moduleName, dataName) != null;
                }
                catch
                {
                    return false;
                }
            }
        }

        public ICacheObj[] GetSharedRapidData(String taskName)
        {
            lock (_refObj)
            {
                CachePcObj cacheObj;
                CheckInit();

                // Keyed by the task, so each task caches its own list. GetTask still runs first, so
                // an unknown task throws even on a cache hit.
                String key = $"{_controller.Name}/RAPID/{taskName}/SHARED_RAPIDDATAS";

                if (taskName != String.Empty)
                {
                    cacheObj = (CachePcObj) GetTask(taskName);
                }
                else
                {
                    throw new ArgumentNullException("taskName");
                }

                ICacheObj[] data = GetData(key);

                if (data == null)
                {
                    // One search per supported type name, with results flattened in the order of
                    // _supportedDataTypes, so all string data come before num data; each symbol
                    // becomes a RapidDataCachePcObj.
                    List<ICacheObj> cacheData = _supportedDataTypes
                        .SelectMany(dataType => ((IRapidSymbol) cacheObj.Tag)
                            .SearchRapidSymbol(_searchProperties, dataType, String.Empty), (dataType, symbol) => new RapidDataCachePcObj(symbol)).Cast
                        <ICacheObj>().ToList();

                    RegisterData(key, cacheData);
                    data = cacheData.ToArray();
                }

                return data;
            }
        }

        public ICacheObj[] GetRoutines(String taskName, String moduleName)
        {
            lock (_refObj)
            {
                CheckInit();

                String key = $"{_controller.Name}/RAPID/{taskName}/{moduleName}/CHILD_ROUTINES";
                ICacheObj[] data = GetData(key);

                if (data == null)
                {
                    // Resolves the module first, which throws if the task or module is unknown;
                    // constructing each RoutinePcCacheObj runs a parameter search on the
                    // controller.
                    List<ICacheObj> cacheData = ((DRAVEVIO.Robotics.Controllers.RapidDomain.Module) ((CachePcObj) GetModule(taskName, moduleName)).Tag).GetRoutines().Select(
                        routine => new RoutinePcCacheObj(routine)).Cast<ICacheObj>().ToList();

                    RegisterData(key, cacheData);
                    data = cacheData.ToArray();
                }

                return data;
            }
        }

        /// <summary>
        /// Runs without the lock. Rapid data resolves its type on first call through
        /// RapidDataCachePcObj, signals always map to float, and anything else gives null.
        /// </summary>
        public Type GetSDKDataType(ICacheObj obj)
        {
            if (obj is RapidDataCachePcObj rapidData)
            {
                return rapidData.GetSdkType(this);
            }
            if (obj is SignalPcObj)
            {
                return typeof(float);
            }
            return null;
        }

        public ICacheObj[] GetMechanicalUnits()
        {
            lock (_refObj)
            {
                CheckInit();

                String key = $"{_controller.Name}/MOTIONSYSTEM/MECHANICALUNITS";
                ICacheObj[] data = GetData(key);

                if (data == null)
                {
                    List<ICacheObj> cacheData = new List<ICacheObj>();
                    // Units keep the motion system's order.
                    foreach (MechanicalUnit unit in _controller.MotionSystem.MechanicalUnits)
                    {
                        cacheData.Add(new MechanicalUnitCache(unit));
                    }
                    RegisterData(key, cacheData);
                    data = cacheData.ToArray();
                }
                return data;
            }
        }

        #endregion IControllerCache implementation

        #region IControllerDownload

        /// <summary>
        /// Logs on with the default user; like the other download members, it does not take
        /// _refObj.
        /// </summary>
        void IControllerDownload.LogOn()
        {
            CheckInit();
            _controller.Logon(UserInfo.DefaultUser);
        }

        void IControllerDownload.LogOff()
        {
            CheckInit();
            _controller.Logoff();
        }

        /// <summary>
        /// Points the SDK file system at the file's folder and the remote directory, then puts the
        /// file under its own name, overwriting. A real controller reads from a copy in the temp
        /// folder instead. For a virtual controller with a systemPath, a read-only target at that
        /// local path is made writable first and read-only again afterwards.
        /// </summary>
        void IControllerDownload.DownloadFile(String localFile, String remoteDirectory, String systemPath)
        {
            CheckInit();

            // Extract directory from localFile
            String localDir = System.IO.Path.GetDirectoryName(localFile);

            // Extract filename from localFile
            String localFileName = System.IO.Path.GetFileName(localFile);

            // GetFileName gives null only when localFile itself is null.
            if (localFileName == null)
            {
                throw new ArgumentException(nameof(localFile));
            }

            _controller.FileSystem.LocalDirectory = localDir;
            _controller.FileSystem.RemoteDirectory = remoteDirectory;

            // For a real controller only the local folder changes; RemoteDirectory stays as set
            // above.
            if (!_controller.IsVirtual)
            {
                String tempDir = System.IO.Path.GetTempPath() + "\\";
                // The copy overwrites any earlier file of the same name in the temp folder.
                System.IO.File.Copy(localFile, tempDir + localFileName, true);

                _controller.FileSystem.LocalDirectory = tempDir;
            }

            Boolean wasReadOnly = false;

            //init to a known but presumably meaningless value
            System.IO.FileAttributes attributes = System.IO.FileAttributes.Normal;

            if (_controller.IsVirtual && systemPath != String.Empty)
            {
                //set file attributes to normal if it's needed
                String remoteFullPath = System.IO.Path.Combine(systemPath, localFileName);

                if (System.IO.File.Exists(remoteFullPath))
                {
                    attributes = System.IO.File.GetAttributes(remoteFullPath);
                    if ((attributes & System.IO.FileAttributes.ReadOnly) > 0)
                    {
                        System.IO.File.SetAttributes(remoteFullPath, System.IO.FileAttributes.Normal);
                        wasReadOnly = true;
                    }
                }
            }

            // Write
            _controller.FileSystem.PutFile(localFileName, localFileName, true);

            if (_controller.IsVirtual && systemPath != String.Empty)
            {
                //return back attributes to ReadOnly if it was necessary
                String remoteFullPath = System.IO.Path.Combine(systemPath, localFileName);
                // Restores the full original attribute set, and only when the file was read-only
                // before and still exists.
                if (System.IO.File.Exists(remoteFullPath) && wasReadOnly && ((attributes & System.IO.FileAttributes.ReadOnly) > 0))
                {
                    System.IO.File.SetAttributes(remoteFullPath, attributes);
                }
            }
        }

        /// <summary>
        /// Sets RemoteDirectory first, which stays changed for later file calls on the controller.
        /// </summary>
        Boolean IControllerDownload.FileExists(String remoteDirectory, String fileName)
        {
            CheckInit();
            _controller.FileSystem.RemoteDirectory = remoteDirectory;
            return _controller.FileSystem.FileExists(fileName);
        }

        /// <summary>
        /// Has the same RemoteDirectory side effect as FileExists.
        /// </summary>
        DateTime IControllerDownload.GetFileCreationTime(String remoteDirectory, String fileName)
        {
            CheckInit();
            _controller.FileSystem.RemoteDirectory = remoteDirectory;
            return _controller.FileSystem.GetFileCreationTime(fileName);
        }

        #endregion IControllerDownload

        #region IControllerCache

        /// <summary>
        /// Returns true when at least one CAB_TASK_MODULES instance in the SYS domain has ModName
        /// equal to moduleName. Any failure is swallowed and gives false, such as a missing domain
        /// or type, or a Hidden value on the first match that Convert.ToBoolean cannot read.
        /// </summary>
        Boolean IControllerCache.GetModuleCfg(String moduleName)
        {
            Boolean result = false;
            lock (_refObj)
            {
                CheckInit();
                try
                {
                    Domain domSys =
                        _controller.Configuration.Domains[_controller.Configuration.Domains.IndexOf("SYS")];
                    var hiddenFlags =
                                domSys.Types[domSys.Types.IndexOf("CAB_TASK_MODULES")].GetInstances()
                                    .Select(inst => new
                                                {
                                                    inst,
                                                    modName = inst.GetAttribute("ModName")
                                                })
                                    .Where(t => (t.modName != null) && t.modName.ToString() == moduleName)
                                    .Select(t => Convert.ToBoolean(t.inst.GetAttribute("Hidden")));
                    if (hiddenFlags.Any())
                    {
                        result = true;
                    }
                }
                catch
                {
                }
            }
            return result;
        }

        #endregion IControllerCache
    }
}
