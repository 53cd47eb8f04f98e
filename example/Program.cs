// Does a caller's part: scans the network, connects to each controller found and prints what
// its cache holds.
using System;
using DRAVEVIO.Robotics.ScreenMaker.Controllers;
using DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK;

internal static class Program
{
    private static void Main()
    {
        // The scanner is disposed when this block ends; each controller cache taken from it is
        // disposed separately, at the end of its own iteration.
        using (INetScanner scanner = new NetScanner())
        {
            // Both flags are passed as true, and the loop works on each returned cache in list
            // order.
            foreach (IControllerCache controller in scanner.ScanControllers(true, true))
            {
                // Initialize runs before the handler is attached and before any of the reads
                // below.
                controller.Initialize();
                // The handler is attached before LogOn, so it is in place for any event raised by
                // the LogOn and LogOff calls that follow.
                controller.ConnectionChanged += (sender, e) => Console.WriteLine($"{controller.SystemName} connected: {e.Connected}");
                // The cast assumes the cache object also implements IControllerDownload; if it
                // does not, the cast throws InvalidCastException.
                IControllerDownload download = (IControllerDownload) controller;
                download.LogOn();

                Console.WriteLine($"{controller.SystemName}: {controller.Name}, version {controller.Version}, virtual {controller.IsVirtual}, " +
                                  $"available {controller.Available}, id {controller.SystemID}, at {controller.IPAddress}");
                // Signals are listed flat, once per controller, while tasks are walked down
                // through their modules.
                foreach (ICacheObj signal in controller.GetSignals())
                {
                    Console.WriteLine($"  signal {signal.Name}: {signal.DataType} [{string.Join(", ", signal.Filters)}]");
                }
                foreach (ICacheObj task in controller.GetTasks())
                {
                    Console.WriteLine($"  task {task.Name}");
                    foreach (ICacheObj module in controller.GetModules(task.Name))
                    {
                        Console.WriteLine($"    module {module.Name}");
                        // GetRoutines is declared to return ICacheObj[], so this foreach casts
                        // each element to IRoutineCache and throws InvalidCastException on any
                        // element that is not one.
                        foreach (IRoutineCache routine in controller.GetRoutines(task.Name, module.Name))
                        {
                            Console.WriteLine($"      routine {routine.Name}, HasParameters {routine.HasParameters}");
                        }
                        // As with routines, each element is cast to IRapidDataCache here.
                        foreach (IRapidDataCache data in controller.GetRapidData(task.Name, module.Name))
                        {
                            PrintData("      data", data, controller);
                        }
                    }
                    // Shared data is read once per task, outside the module loop, so it prints
                    // with a shorter indent than module data.
                    foreach (IRapidDataCache data in controller.GetSharedRapidData(task.Name))
                    {
                        PrintData("    shared data", data, controller);
                    }
                }
                // Each element is cast to IMechUnitCacheObj, as with routines and data above.
                foreach (IMechUnitCacheObj unit in controller.GetMechanicalUnits())
                {
                    Console.WriteLine($"  mechanical unit {unit.Name}, IsTcpRobot {unit.IsTcpRobot}");
                }

                // LogOff comes before Dispose, and the IDisposable cast has the same requirement
                // as the IControllerDownload cast above.
                download.LogOff();
                ((IDisposable) controller).Dispose();
            }
        }
    }

    /// <summary>
    /// Prints one line per data item, and its dimensions go inside literal braces: Dimensions [2,
    /// 3] prints as {2,3}, and an empty array prints as {}.
    /// </summary>
    private static void PrintData(string label, IRapidDataCache data, IControllerCache controller)
    {
        // The SDK type comes from the controller, not from the data item, and only that type's
        // Name is printed.
        Console.WriteLine($"{label} {data.Name}: {data.DataType} {{{string.Join(",", data.Dimensions)}}}, " +
                          $"IsArray {data.IsArray}, SDK type {controller.GetSDKDataType(data).Name}");
    }
}
