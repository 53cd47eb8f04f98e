/*
 * Tests the network scanner, controller cache, type provider and download interface against a
 * private copy of a sample controller network. The constructor copies the sample tree into a new
 * temp folder and points CONTROLLER_NETWORK at it, and Dispose deletes that copy, so files a test
 * writes never reach the sample or later tests. Most tests scan, pick one controller by system
 * name and call Initialize before querying it; one test shows queries throw before Initialize and
 * after Dispose. Some tests edit controller files partway through to show which values stay cached
 * and which change after LogOn or Refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.ScreenMaker.Controllers;
using DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK;
using Xunit;

/// <summary>
/// Each test runs on its own copy of the sample network in stubs/network. The tests share the
/// process-wide CONTROLLER_NETWORK, so they stay in this one class, which xunit runs in sequence.
/// </summary>
public class ControllerCacheTests : IDisposable
{
    /// <summary>
    /// A fresh Guid per instance gives every test its own folder, because xunit builds a new
    /// instance of the class for each test.
    /// </summary>
    private readonly string _network = Path.Combine(Path.GetTempPath(), "network-" + Guid.NewGuid());

    public ControllerCacheTests()
    {
        string sample = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs from the test output folder one parent at a time until a folder holding
        // stubs/network is found.
        while (!Directory.Exists(Path.Combine(sample, "stubs", "network")))
        {
            // A trailing '/' is trimmed first, because GetDirectoryName of a path ending in a
            // separator returns that same folder, and the loop would never climb.
            sample = Path.GetDirectoryName(sample.TrimEnd('/'));
        }
        sample = Path.Combine(sample, "stubs", "network");
        // Folders are made before files so that each File.Copy below finds its target directory;
        // empty sample folders are copied too.
        foreach (string folder in Directory.GetDirectories(sample, "*", SearchOption.AllDirectories))
        {
            // Replace swaps the sample root prefix for the temp root, keeping the relative layout.
            Directory.CreateDirectory(folder.Replace(sample, _network));
        }
        foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            File.Copy(file, file.Replace(sample, _network));
        }
        // Every scan reads the network through this variable, so it has to point at the copy
        // before any test creates a scanner.
        Environment.SetEnvironmentVariable("CONTROLLER_NETWORK", _network);
    }

    public void Dispose()
    {
        // The recursive delete also removes whatever the test added, such as Extra.mod, HOME
        // folders and screen.xml.
        Directory.Delete(_network, true);
    }

    private static IControllerCache Connect(string systemName)
    {
        // Passing true for both flags scans real and virtual controllers alike; Single throws
        // unless exactly one has the name, and queries need Initialize first.
        IControllerCache controller = new NetScanner().ScanControllers(true, true).Single(found => found.SystemName == systemName);
        controller.Initialize();
        return controller;
    }

    private static string[] Names(IEnumerable<ICacheObj> objects) => objects.Select(obj => obj.Name).ToArray();

    [Fact]
    public void ScanControllers_FindsTheKindsAskedFor()
    {
        INetScanner scanner = new NetScanner();
        // The first flag selects real controllers and the second virtual ones: each flag alone
        // finds one, both find two, neither finds none.
        Assert.Equal(new[] {"RC_WeldLine"}, scanner.ScanControllers(true, false).Select(found => found.SystemName));
        Assert.Equal(new[] {"VC_PaintCell"}, scanner.ScanControllers(false, true).Select(found => found.SystemName));
        Assert.Equal(2, scanner.ScanControllers(true, true).Count);
        Assert.Empty(scanner.ScanControllers(false, false));
    }

    [Fact]
    public void Connection_ReadsIdentityLiveOnlyOnceConnected_AndDisposeEndsAccess()
    {
        IControllerCache controller = new NetScanner().ScanControllers(false, true)[0];
        Assert.Throws<InvalidOperationException>(() => controller.GetTasks());
        controller.Initialize();
        string sys = Path.Combine(_network, "VC_PaintCell", "SYS.cfg");
        // SYS.cfg is edited after Initialize, so the name seen next shows whether the value was
        // cached.
        File.WriteAllText(sys, File.ReadAllText(sys).Replace("\"PaintCell\"", "\"Renamed\""));
        List<bool> seen = new List<bool>();
        // Subscribed after Initialize, so only the change caused by LogOn is recorded.
        controller.ConnectionChanged += (sender, e) => seen.Add(e.Connected);

        // Before LogOn, Name still gives the value read at Initialize; after LogOn raises one
        // event with Connected true, it gives the edited name.
        Assert.Equal("PaintCell", controller.Name);
        ((IControllerDownload) controller).LogOn();
        Assert.Equal(new[] {true}, seen);
        Assert.Equal("Renamed", controller.Name);
        Assert.True(controller.Available);
        Assert.Equal(new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), controller.SystemID);

        ((IDisposable) controller).Dispose();
        // After Dispose, queries throw the same exception as before Initialize.
        Assert.Throws<InvalidOperationException>(() => controller.GetSignals());
    }

    [Fact]
    public void GetSignals_ListsDigitalGroupAnalogWithTheirFilters()
    {
        IControllerCache controller = Connect("VC_PaintCell");
        ICacheObj[] signals = controller.GetSignals();
        // Signals are not sorted alphabetically: aoSpeed comes last.
        Assert.Equal(new[] {"diStart", "doLamp", "giRecipe", "aoSpeed"}, Names(signals));
        Assert.Equal(new[] {"Digital", "Digital", "Group", "Analog"}, signals.Select(signal => signal.DataType));
        // A digital input carries its direction, its type and a further Common filter; the analog
        // output carries only direction and type.
        Assert.Equal(new[] {"Input", "Digital", "Common"}, signals[0].Filters);
        Assert.Equal(new[] {"Output", "Analog"}, signals[3].Filters);
        Assert.Equal(typeof(float), controller.GetSDKDataType(signals[0]));
    }

    [Fact]
    public void RapidTree_ListsTasksSortedModulesAndRoutines()
    {
        IControllerCache controller = Connect("VC_PaintCell");
        Assert.Equal(new[] {"T_ROB1", "T_ROB2"}, Names(controller.GetTasks()));
        Assert.Equal(new[] {"MainModule", "user"}, Names(controller.GetModules("T_ROB1")));
        // Routines come in case-insensitive order: main precedes MoveTo, which an ordinal sort
        // would place before lowercase names.
        Assert.Equal(new[] {"main False", "MoveTo True", "Twice True"},
            controller.GetRoutines("T_ROB1", "MainModule").Cast<IRoutineCache>().Select(routine => $"{routine.Name} {routine.HasParameters}"));
        // An unknown module gives a dedicated exception rather than an empty array.
        Assert.Throws<RapidModuleNotFoundException>(() => controller.GetRoutines("T_ROB1", "NoModule"));
    }

    [Fact]
    public void GetRapidData_GivesModuleGlobalsAndTaskData()
    {
        IControllerCache controller = Connect("VC_PaintCell");
        IRapidDataCache[] data = controller.GetRapidData("T_ROB1", "MainModule").Cast<IRapidDataCache>().ToArray();
        // Module data keeps a non-alphabetical order, with pHome before nCount.
        Assert.Equal(new[] {"pHome", "nCount", "nSpeeds"}, Names(data));
        Assert.Equal("robtarget", data[0].DataType);
        Assert.Equal(typeof(RobTarget), controller.GetSDKDataType(data[0]));
        Assert.False(data[1].IsArray);
        Assert.True(data[2].IsArray);
        Assert.Equal(new[] {3}, data[2].Dimensions);
        // An empty module name widens the query to the whole task, giving six items that include
        // the three above.
        Assert.Equal(new[] {"tGun", "wBooth", "pHome", "nCount", "nSpeeds", "sCell"}, Names(controller.GetRapidData("T_ROB1", "")));
        // An empty task name throws ArgumentNullException, not an empty result.
        Assert.Throws<ArgumentNullException>(() => controller.GetRapidData("", ""));

        // bBusy exists though GetRapidData omitted it, so RapidDataExists finds declarations that
        // GetRapidData leaves out.
        Assert.True(controller.RapidDataExists("T_ROB1", "MainModule", "bBusy"));
        Assert.False(controller.RapidDataExists("T_ROB1", "MainModule", "nStep"));
        // An unknown task gives false instead of throwing.
        Assert.False(controller.RapidDataExists("T_ROB9", "MainModule", "nCount"));
    }

    [Fact]
    public void GetSharedRapidData_GivesEachTaskItsOwnPersistents()
    {
        IControllerCache controller = Connect("VC_PaintCell");
        // Each task has its own set of shared data; T_ROB2 sees none of T_ROB1's.
        Assert.Equal(new[] {"nCount", "nSpeeds", "tGun", "wBooth"}, Names(controller.GetSharedRapidData("T_ROB1")));
        Assert.Equal(new[] {"nParts", "pDrop"}, Names(controller.GetSharedRapidData("T_ROB2")));
        Assert.Throws<ArgumentNullException>(() => controller.GetSharedRapidData(""));
    }

    [Fact]
    public void GetMechanicalUnits_TellsTcpRobots()
    {
        Assert.Equal(new[] {"ROB_1 True", "TRACK_1 False"},
            Connect("VC_PaintCell").GetMechanicalUnits().Cast<IMechUnitCacheObj>().Select(unit => $"{unit.Name} {unit.IsTcpRobot}"));
    }

    [Fact]
    public void GetModuleCfg_TellsListedModules()
    {
        IControllerCache controller = Connect("VC_PaintCell");
        Assert.True(controller.GetModuleCfg("user"));
        Assert.False(controller.GetModuleCfg("MainModule"));
    }

    [Fact]
    public void TypeProvider_WrapsTheBuiltInTypes()
    {
        ITypeProvider provider = new TypeProvider();
        Assert.Equal(15, provider.GetBuiltInTypes().Length);
        Assert.Equal("Num", provider.GetTypeWrap(typeof(double)).Name);
        // Lookup by assembly-qualified name works with a null first argument.
        ITypeWrap robTarget = provider.GetTypeWrap(null, typeof(RobTarget).AssemblyQualifiedName);
        Assert.Equal(new[] {"trans", "rot", "robconf", "extax"}, robTarget.ComponentsName);
        Assert.Equal("Pos", robTarget.GetComponentType("trans").Name);

        // The four inner lists fill trans, rot, robconf and extax in that order, so z is the third
        // item of the first list and cf4 the second item of the third, here -1.
        RobTarget target = (RobTarget) robTarget.CreateObject("[[1,2,3],[1,0,0,0],[0,-1,0,1],[9E9,9E9,9E9,9E9,9E9,9E9]]");
        Assert.Equal(3, target.trans.z);
        Assert.Equal(-1, target.robconf.cf4);
        // A name that is not a .NET type name throws NotImplementedException.
        Assert.Throws<NotImplementedException>(() => provider.GetTypeWrap(null, "speeddata"));
    }

    [Fact]
    public void Refresh_ShowsChangedFilesOnlyAfterwards()
    {
        IControllerCache controller = Connect("VC_PaintCell");
        Assert.Equal(new[] {"Station"}, Names(controller.GetModules("T_ROB2")));
        File.WriteAllText(Path.Combine(_network, "VC_PaintCell", "RAPID", "T_ROB2", "Extra.mod"), "MODULE Extra\nENDMODULE\n");
        // A file added after the first listing stays invisible until Refresh, which shows the
        // module list is cached.
        Assert.Equal(new[] {"Station"}, Names(controller.GetModules("T_ROB2")));
        controller.Refresh();
        Assert.Equal(new[] {"Extra", "Station"}, Names(controller.GetModules("T_ROB2")));
    }

    [Fact]
    public void DownloadFile_CopiesToRealAndVirtualControllers_KeepingReadOnly()
    {
        string local = Path.Combine(_network, "screen.xml");
        File.WriteAllText(local, "new");
        IControllerDownload real = (IControllerDownload) Connect("RC_WeldLine");
        // The HOME folder is created before LogOn and download.
        Directory.CreateDirectory(Path.Combine(_network, "RC_WeldLine", "HOME"));
        real.LogOn();
        Assert.False(real.FileExists("HOME", "screen.xml"));
        // The real controller is given an empty third argument.
        real.DownloadFile(local, "HOME", "");
        Assert.True(real.FileExists("HOME", "screen.xml"));
        // The creation time must lie within the last minute, showing the file was newly written.
        Assert.InRange(real.GetFileCreationTime("HOME", "screen.xml"), DateTime.Now.AddMinutes(-1), DateTime.Now);
        real.LogOff();

        IControllerDownload virtualController = (IControllerDownload) Connect("VC_PaintCell");
        string home = Path.Combine(_network, "VC_PaintCell", "HOME");
        string target = Path.Combine(Directory.CreateDirectory(home).FullName, "screen.xml");
        File.WriteAllText(target, "old");
        File.SetAttributes(target, FileAttributes.ReadOnly);
        // The virtual controller is given its HOME path; the read-only target is overwritten and
        // keeps its ReadOnly flag.
        virtualController.DownloadFile(local, "HOME", home);
        Assert.Equal("new", File.ReadAllText(target));
        Assert.True(File.GetAttributes(target).HasFlag(FileAttributes.ReadOnly));
    }
}
