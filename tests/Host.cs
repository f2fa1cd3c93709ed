/*
 * Builds the shared fixture: one simulated unit at board index 2 with two IO boards, a driver
 * serving only that unit, a message wrapper, and a feature manager holding the flash, flight
 * recorder and loader entries. The constructor only wires the platform; Created then calls Create
 * with the feature manager and a null configuration.
 */
using torneTec.Clib;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.Platforms;

namespace torneTec.PlatformManagement.Tests
{
    /// <summary>The host's part, as the example does it: a simulated unit, its driver, and the platform on them.</summary>
    public class Host
    {
        /// <summary>
        /// The platform is built with this BoardIndex, so driver lookups match this unit. The IO
        /// board order is the order that JobTests expects back.
        /// </summary>
        public readonly DS1401Unit Unit = new DS1401Unit { BoardIndex = 2, IOBoards = { "CAN-1", "ADC-2" } };
        public readonly MessageWrapper Messages = new MessageWrapper();
        public readonly FeatureManager Features = new FeatureManager();
        public readonly UsbFlightRecorderProvider FlightRecorder = new UsbFlightRecorderProvider();
        public readonly ClibDriver Driver;
        public readonly DS1401Platform Platform;

        public Host(string name = "Lab1")
        {
            Driver = new ClibDriver(Unit);
            Features.Features["FlashManagementProvider"] = new FlashManagementProvider();
            Features.Features["FlightRecorderProvider"] = FlightRecorder;
            // The factory takes the board index, so the loader is created for whichever board the
            // platform asks for.
            Features.Types[ObjectFactoryTypeNames.DS1401Loader] = index => new torneTec.PlatformManagement.PlatformObjects.DownloadManager.DS1401Loader(index);
            Platform = new DS1401Platform(new PlatformCreationInfo(Unit.BoardIndex, Driver, Messages), name);
        }

        public DS1401Platform Created()
        {
            Platform.Create(Features, null);
            return Platform;
        }
    }
}
