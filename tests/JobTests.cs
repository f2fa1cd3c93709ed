/*
 * Exercises the host-facing jobs of DS1401Platform against the simulated unit. These cover IO
 * board listing across connect and disconnect, property lists, the node tree, icon numbers read
 * through GetPlatformInformation, menu commands routed to feature providers, flash options and
 * disposal. Each test builds its own Host, so no state carries between tests. Within a test the
 * order matters, because the connection, plug and processor state are changed on the unit directly
 * between reads.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Platforms.Automation;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Goes through the public entry, which forwards to GetPlatformInformationInternal.
        /// </summary>
        private static object Info(Host host, PlatformInformation item) { return host.Platform.GetPlatformInformation(item); }

        [Fact]
        public void ConnectListsEachIOBoardOnceAndDisconnectRemovesThem()
        {
            var platform = new Host().Created();
            // Before Connect, no IO boards are listed.
            Assert.Empty(platform.IOBoards);
            platform.Connect(0);
            Assert.True(platform.IsConnected);
            Assert.Equal(new[] { "CAN-1", "ADC-2" }, platform.IOBoards.Select(b => b.Name));
            platform.Disconnect();
            // Disconnect empties the list.
            Assert.Empty(platform.IOBoards);
            platform.Connect(0);
            // After reconnecting there are 2 boards, not 4, so the list is rebuilt on each connect
            // rather than appended to.
            Assert.Equal(2, platform.IOBoards.Count());
        }

        [Fact]
        public void PropertyListsAreFreshAndDynamicOnesAreBoardProperties()
        {
            var platform = new Host().Created();
            var board = (List<string>)platform.Properties;
            Assert.Equal(15, board.Count);
            // An empty difference means that every dynamic property is also one of the board
            // properties.
            Assert.Empty(platform.DynamicBoardProperties.Except(board));
            board.Clear();
            Assert.Equal(15, platform.Properties.Count());
        }

        [Fact]
        public void PlatformNodesAreBuiltFromTheResourceLayout()
        {
            var nodes = new Host().Created().BuildPlatformNodes().ToList();
            // Three top-level nodes come from the layout, and the first one has exactly one child.
            Assert.Equal(new[] { "Real-Time Processor", "Flash", "IO Boards" }, nodes.Select(n => n.Name));
            Assert.Equal("Application", nodes[0].Children.Single().Name);
        }

        [Fact]
        public void ConnectionIconFollowsConnectionThenPlugState()
        {
            var host = new Host();
            // Create is never called here, so these icon numbers need no feature manager. 23 is
            // disconnected with the unit plugged. 26 is the unit unplugged, which the driver then
            // no longer reports. 24 is connected.
            Assert.Equal(23, Info(host, PlatformInformation.piHardwareConnectionState));
            host.Unit.Plugged = false;
            Assert.Equal(26, Info(host, PlatformInformation.piHardwareConnectionState));
            host.Unit.Plugged = true;
            host.Platform.Connect(0);
            Assert.Equal(24, Info(host, PlatformInformation.piHardwareConnectionState));
            Assert.Equal("DS1401", Info(host, PlatformInformation.piHardwarePlatformType));
            Assert.Equal("Lab1", Info(host, PlatformInformation.piPlatformName));
            // The memory item is reported as available, besides the platform name that the base
            // class knows about.
            Assert.True(host.Platform.HasPlatformInformation(PlatformInformation.piDynamicApplicationMemory));
        }

        [Theory]
        [InlineData(ProcessorState.Running, 7)]
        [InlineData(ProcessorState.Restarting, 8)]
        [InlineData(ProcessorState.Offline, 4)]
        [InlineData(ProcessorState.Idle, 4)]
        [InlineData(ProcessorState.Stopped, 0)]
        public void MemoryIconFollowsProcessorState(ProcessorState state, int icon)
        {
            // After Connect the processor state is read from the unit field, so setting it
            // afterwards takes effect. Offline and Idle share icon 4, and Offline here comes from
            // the unit, not from a disconnect.
            var host = new Host();
            host.Platform.Connect(0);
            host.Unit.ProcessorState = state;
            Assert.Equal(icon, Info(host, PlatformInformation.piDynamicApplicationMemory));
        }

        [Fact]
        public void MenuCommandsOnANodeReachTheirProviders()
        {
            var host = new Host();
            var platform = host.Created();
            // The node is built before Connect, so building nodes does not need a connection.
            var node = platform.BuildPlatformNodes().First();
            host.Unit.FlashApplication = "old.rta";
            platform.Connect(0);
            // Command 6 returns null and clears the flash application on the unit.
            Assert.Null(platform.InvokeMenuCommand(node, 6));
            Assert.Null(host.Unit.FlashApplication);
            // Command 11 opens a flight recorder folder whose path ends in the platform name.
            platform.InvokeMenuCommand(node, 11);
            Assert.EndsWith("Lab1", host.FlightRecorder.OpenedFolder);
            Assert.True(platform.GetMenuItemEnabled(node, 3));
            platform.Disconnect();
            // Item 2 stays enabled after Disconnect, while item 3 is enabled only while connected.
            Assert.True(platform.GetMenuItemEnabled(node, 2));
            Assert.False(platform.GetMenuItemEnabled(node, 3));
        }

        [Fact]
        public void MenuCommandsFromNoNodeOrWithoutProviderRunNothing()
        {
            var host = new Host();
            var platform = host.Created();
            platform.Connect(0);
            host.Unit.FlashApplication = "old.rta";
            // A source that is not a tree node runs nothing, and its items are disabled.
            Assert.Null(platform.InvokeMenuCommand("no node", 6));
            Assert.Null(platform.InvokeMenuCommand("no node", 11));
            Assert.False(platform.GetMenuItemEnabled("no node", 2));
            Assert.Equal("old.rta", host.Unit.FlashApplication);
            Assert.Null(host.FlightRecorder.OpenedFolder);
            // The providers are removed after Create, and the node is built after that. Commands
            // on it then leave the flash application unchanged.
            host.Features.Features.Clear();
            var node = platform.BuildPlatformNodes().First();
            Assert.Null(platform.InvokeMenuCommand(node, 6));
            Assert.Null(platform.InvokeMenuCommand(node, 11));
            Assert.Equal("old.rta", host.Unit.FlashApplication);
        }

        [Fact]
        public void FlashOptionsOfferTrcRtaMapImg()
        {
            // The options are read without Create or Connect.
            Assert.Equal(FlashOption.FO_TRC | FlashOption.FO_RTA | FlashOption.FO_MAP | FlashOption.FO_IMG, new Host().Platform.Options);
        }

        [Fact]
        public void DisposeDestroysIOBoardsAndTheFacadeIsBuiltAnew()
        {
            var platform = new Host().Created();
            platform.Connect(0);
            var facade = (DS1401PlatformAutomation)platform.AutomationFacade;
            // Two reads give the same facade, so the platform holds on to it.
            Assert.Same(facade, platform.AutomationFacade);
            platform.Dispose();
            Assert.Empty(platform.IOBoards);
            // Dispose clears the old facade's BoardDetails and empties the IO boards. The next
            // read builds a new facade.
            Assert.Null(facade.BoardDetails);
            Assert.NotSame(facade, platform.AutomationFacade);
        }
    }
}
