/*
 * Checks platform creation through a Host. A successful Create names the platform and sets its
 * type and submodule number. A failed Create must leave alone the IO boards that Connect set up.
 */
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Platforms;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void CreateNamesThePlatform()
        {
            var host = new Host("Lab1");
            Assert.True(host.Platform.Create(host.Features, null));
            // The expected name is the host name followed by the platform type in brackets.
            Assert.Equal("Lab1 [DS1401]", host.Platform.DisplayName);
            Assert.Equal(PlatformType.DS1401, host.Platform.PlatformType);
            Assert.Equal(1401, host.Platform.SubModuleNumber);
        }

        [Fact]
        public void FailedCreateLeavesTheIOBoardsUntouched()
        {
            var host = new Host();
            host.Platform.Connect(0);
            Assert.Equal(2, host.Platform.IOBoards.Count());
            Assert.False(host.Platform.Create(null, null));
            Assert.Equal(2, host.Platform.IOBoards.Count());
            // A platform built on its own rather than taken from a host is expected to fail, even
            // when given that host's features.
            Assert.False(new DS1401Platform().Create(host.Features, null));
        }
    }
}
