/*
 * Tests the automation facade of DS1401Platform against a simulated unit. Facade fills the unit
 * with known values and returns the facade that a created platform hands out. One test connects
 * and reads those values back through BoardDetails, MemoryInfo and RegisterInfo. The other two
 * read or write without connecting: NetClient still round-trips, and reads that need the unit fail
 * with the access error.
 */
using System;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Platforms.Automation;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    /// <summary>The test thread is not the invokers' thread, so each call is marshalled as from an automation client.</summary>
    public class AutomationTests
    {
        /// <summary>
        /// Sets the values on the same DS1401Unit object that the host's driver serves, so the
        /// facade sees them without any copy step. It does not connect; each test decides that.
        /// GlobalRAMSize is 1 &lt;&lt; 20, that is 1048576.
        /// </summary>
        private static DS1401PlatformAutomation Facade(Host host)
        {
            host.Unit.PortAddress = 0x300;
            host.Unit.SerialNumber = 4711;
            host.Unit.ProcessorType = "PPC";
            host.Unit.BusFrequency = 133;
            host.Unit.GlobalRAMSize = 1 << 20;
            return (DS1401PlatformAutomation)host.Created().AutomationFacade;
        }

        [Fact]
        public void FacadeHandsOutTheUnitsValuesAcrossThreads()
        {
            var host = new Host();
            var facade = Facade(host);
            // The driver reports the plugged unit at board index 2, so this connects. The
            // processor keeps the unit's default Idle state, which is what the ProcessorState
            // assertion below expects.
            host.Platform.Connect(0);
            Assert.Equal(0x300, facade.BoardDetails.PortAddress);
            Assert.Equal(4711, facade.BoardDetails.SerialNumber);
            Assert.Equal("PPC", facade.BoardDetails.ProcessorType);
            Assert.Equal(133, facade.BoardDetails.BusFrequency);
            Assert.Equal(ProcessorState.Idle, facade.BoardDetails.ProcessorState);
            // These two members are expected to throw NotImplementedException even on a connected
            // unit. If one gets an implementation, the assertion has to change with it.
            Assert.Throws<NotImplementedException>(() => facade.BoardDetails.BatteryVoltage);
            Assert.Equal(1 << 20, facade.MemoryInfo.GlobalRAMSize);
            Assert.Throws<NotImplementedException>(() => facade.MemoryInfo.LocalRAMSize);
            Assert.Equal(PlatformType.PtDS1401, facade.RegisterInfo.Type);
        }

        [Fact]
        public void NetClientIsReadBackAsSet()
        {
            // There is no Connect here. The net client value is expected to be stored and read
            // back whether or not the platform is connected.
            var facade = Facade(new Host());
            facade.RegisterInfo.NetClient = "client-7";
            Assert.Equal("client-7", facade.RegisterInfo.NetClient);
        }

        [Fact]
        public void InaccessiblePlatformRaisesTheAccessErrorFirst()
        {
            // The platform is never connected, so each of these reads must fail with
            // InvalidOperationException, the type that AccessibleUnit throws. That includes
            // BoardTemperature and FlashEPROMSize, so the access check has to come before any
            // other outcome of those members.
            var facade = Facade(new Host());
            Assert.Throws<InvalidOperationException>(() => facade.BoardDetails.BoardTemperature);
            Assert.Throws<InvalidOperationException>(() => facade.BoardDetails.SerialNumber);
            Assert.Throws<InvalidOperationException>(() => facade.MemoryInfo.FlashEPROMSize);
            Assert.Throws<InvalidOperationException>(() => facade.MemoryInfo.GlobalRAMSize);
        }
    }
}
