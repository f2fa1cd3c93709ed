// The start: does the host's part with the stand-ins of stubs/ and runs every job of the real
// DS1401Platform, printing what each returns.
// Usage: dotnet run --project example -- <platform name> <application file>
using System;
using System.Linq;
using System.Threading.Tasks;

using torneTec.Clib;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.Platforms;
using torneTec.PlatformManagement.Platforms.Automation;

// The platform name and the application path come from the first two command-line arguments, and
// each has its own default. With no arguments the run uses "Lab1" and "example/sample.rta"; with
// one argument only the application falls back.
var name = args.Length > 0 ? args[0] : "Lab1";
var application = args.Length > 1 ? args[1] : "example/sample.rta";

// The host: a simulated unit behind the CLib driver, the message window, the feature manager
// that is also the object factory, and the creation info with the unit's board index.
var unit = new DS1401Unit
{
    BoardIndex = 0, IOBoards = { "CAN-1", "ADC-2" }, PortAddress = 0x300, SerialNumber = 1401017,
    ProcessorType = "PPC750GX", ProcessorFrequency = 800, BusFrequency = 133, BoardVersion = "3.2",
    GlobalRAMSize = 64 << 20, FlashApplication = "previous.rta", PendingErrors = { "Host interface: watchdog timeout." },
};
// The driver wraps the simulated unit, but later steps also change that same unit object directly
// (ProcessorState, Plugged, ResetErrorCode, GoldenCodeBooted) between calls to the platform. This
// lets each step set up the unit state it reports on.
var driver = new ClibDriver(unit);
var messages = new MessageWrapper();
var features = new FeatureManager();
features.Features["FlashManagementProvider"] = new FlashManagementProvider();
features.Features["FlightRecorderProvider"] = new UsbFlightRecorderProvider();
// The object factory entry maps the qualified loader name to a constructor that receives the board
// index given to CreateFromQualifiedName. For a name with no entry, that call returns default when
// throwOnError is false and throws KeyNotFoundException when it is true.
features.Types[ObjectFactoryTypeNames.DS1401Loader] = index => new DS1401Loader(index);
var platform = new DS1401Platform(new PlatformCreationInfo(unit.BoardIndex, driver, messages), name);

Console.WriteLine("1 create and name");
// Create receives the feature manager, which also serves as the object factory, before any other
// platform call; its second argument is null.
Console.WriteLine("  Create: " + platform.Create(features, null));
Console.WriteLine("  display name: " + platform.DisplayName + ", type: " + platform.PlatformType + ", submodule: " + platform.SubModuleNumber);

Console.WriteLine("2 connect and disconnect");
// Boards reads platform.IOBoards each time it is called, so every print shows the list at that
// moment. It is called while connected, after Disconnect, after reconnecting, from another thread
// in step 10, and after Dispose.
string Boards() => "[" + string.Join(", ", platform.IOBoards.Select(b => b.Name)) + "]";
// The connection-state value is read before the first Connect but printed only in step 5, next to
// the value read while connected.
var icon = platform.GetPlatformInformation(PlatformInformation.piHardwareConnectionState);
platform.Connect(0);
Console.WriteLine("  connected: " + platform.IsConnected + ", IO boards " + Boards());
platform.Disconnect();
Console.WriteLine("  disconnected: " + platform.IsConnected + ", IO boards " + Boards());
platform.Connect(0);
Console.WriteLine("  connected again: IO boards " + Boards());

Console.WriteLine("3 properties for the common UI");
Console.WriteLine("  board: " + string.Join(", ", platform.Properties));
Console.WriteLine("  dynamic: " + string.Join(", ", platform.DynamicBoardProperties));

Console.WriteLine("4 platform tree");
var nodes = platform.BuildPlatformNodes().ToList();
// Print walks the tree depth first, so each node is printed before its children, indented two
// spaces deeper than its parent.
void Print(IHardwareNode node, string indent)
{
    Console.WriteLine(indent + node.Name);
    foreach (var child in node.Children) Print(child, indent + "  ");
}
nodes.ForEach(node => Print(node, "  "));

Console.WriteLine("5 platform information");
Console.WriteLine("  connection icon: " + icon + " before connecting, "
    + platform.GetPlatformInformation(PlatformInformation.piHardwareConnectionState) + " connected");
foreach (ProcessorState state in Enum.GetValues(typeof(ProcessorState)))
{
    unit.ProcessorState = state;
    Console.WriteLine("  memory icon while " + state + ": " + platform.GetPlatformInformation(PlatformInformation.piDynamicApplicationMemory));
}
unit.ProcessorState = ProcessorState.Idle;
Console.WriteLine("  hardware type: " + platform.GetPlatformInformation(PlatformInformation.piHardwarePlatformType)
    + ", platform name (base): " + platform.GetPlatformInformation(PlatformInformation.piPlatformName));
foreach (PlatformInformation item in Enum.GetValues(typeof(PlatformInformation)))
    Console.WriteLine("  has " + item + ": " + platform.HasPlatformInformation(item));

Console.WriteLine("6 menu commands");
var node = nodes.First();
// String concatenation evaluates left to right, so RTApplication is read before menu command 6
// runs and again after it. The line therefore shows the value before and after the command. A null
// command result prints as "null", and a null application afterwards prints as "nothing".
Console.WriteLine("  in flash: " + platform.RTApplication + "; 6 clear flash returns " + (platform.InvokeMenuCommand(node, 6) ?? "null")
    + ", in flash now: " + (platform.RTApplication ?? "nothing"));
platform.InvokeMenuCommand(node, 11);
platform.Disconnect();
Console.WriteLine("  disconnected: item 2 enabled " + platform.GetMenuItemEnabled(node, 2) + ", item 3 enabled " + platform.GetMenuItemEnabled(node, 3));
unit.Plugged = false;
Console.WriteLine("  unplugged: connection icon " + platform.GetPlatformInformation(PlatformInformation.piHardwareConnectionState));
unit.Plugged = true;
platform.Connect(0);

Console.WriteLine("7 load a real-time application, twice");
// The given application is loaded twice, then missing.rta. A null result prints "not loaded";
// otherwise the processor state is read from the unit right after that load.
foreach (var path in new[] { application, application, "missing.rta" })
{
    var loaded = platform.LoadRTApplication(path, LoadOption.Flash);
    Console.WriteLine("  " + path + ": " + (loaded == null ? "not loaded" : "loaded " + loaded.Name + ", processor " + unit.ProcessorState));
}
Console.WriteLine("  RTApplications: " + string.Join(", ", platform.RTApplications.Select(a => a.Name)) + ", in flash: " + platform.RTApplication);

Console.WriteLine("8 stop the real-time processor");
// A separate platform access and download manager are built here so StopRtp can be called on its
// own. Its progress handler ignores every update, and the loader gets the unit's own board index.
var access = driver.CreatePlatformAccess(driver.GetPlatformInfo(unit.BoardIndex));
var stopper = new DS1401DownloadManager(new DS1401Loader(unit.BoardIndex), platform, messages, (s, e) => { }, access, driver.DriverHandle);
unit.ResetErrorCode = -17;
Console.WriteLine("  StopRtp with a failing reset: " + stopper.StopRtp(access, driver.DriverHandle) + ", processor " + unit.ProcessorState);
unit.ResetErrorCode = 0;
Console.WriteLine("  StopRtp: " + stopper.StopRtp(access, driver.DriverHandle) + ", processor " + unit.ProcessorState
    + ", board locked " + unit.Locked + "; StopRtp again: " + stopper.StopRtp(access, driver.DriverHandle) + ", resets " + unit.Resets);

Console.WriteLine("9 check the unit for errors");
// The unit also still carries the pending error it was created with. Any message the check submits
// goes to MessageWrapper.Submit, which prints it as a "[message]" line.
unit.GoldenCodeBooted = true;
platform.CheckForErrors();

Console.WriteLine("10 automation from another thread");
// The facade is cast to its concrete class so that step 12 can check whether this same object
// hands out null board details after Dispose.
var facade = (DS1401PlatformAutomation)platform.AutomationFacade;
// Task.Run executes the block on a thread-pool thread rather than the thread that created the
// platform. Awaiting it keeps the output of step 11 after this step.
await Task.Run(() =>
{
    // Try turns a read that throws into the exception's type name, so one failing value does not
    // end the step.
    string Try(Func<object> read)
    {
        try { return read().ToString(); }
        catch (Exception e) { return e.GetType().Name; }
    }
    IPmMABXBoardDetails details = facade.BoardDetails;
    Console.WriteLine("  board: port 0x" + details.PortAddress.ToString("X") + ", " + details.ProcessorType + " at " + details.ProcessorFrequency
        + " MHz, " + details.ProcessorState + ", serial " + details.SerialNumber + ", version " + details.BoardVersion + ", bus " + details.BusFrequency + " MHz");
    Console.WriteLine("  battery: " + Try(() => details.BatteryVoltage) + ", board temperature: " + Try(() => details.BoardTemperature)
        + ", processor temperature: " + Try(() => details.ProcessorTemperature));
    Console.WriteLine("  memory: global RAM " + facade.MemoryInfo.GlobalRAMSize + ", local RAM " + Try(() => facade.MemoryInfo.LocalRAMSize)
        + ", flash EPROM " + Try(() => facade.MemoryInfo.FlashEPROMSize));
    // NetClient is written and then read back through the same RegisterInfo object.
    facade.RegisterInfo.NetClient = "client@" + name;
    Console.WriteLine("  register: NetClient " + facade.RegisterInfo.NetClient + ", type " + facade.RegisterInfo.Type);
    Console.WriteLine("  IO boards " + Boards());
});

Console.WriteLine("11 flash options: " + platform.Options);

Console.WriteLine("12 dispose");
platform.Connect(0);
platform.Dispose();
// DS1401PlatformAutomation.Dispose sets its helpers to null, so "facade disposed" is true once the
// old facade was disposed. "New facade" is true when AutomationFacade now returns a different
// object.
Console.WriteLine("  IO boards " + Boards() + ", facade disposed: " + (facade.BoardDetails == null)
    + ", new facade: " + !ReferenceEquals(facade, platform.AutomationFacade));
