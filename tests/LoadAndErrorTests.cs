/*
 * Tests loading an application, stopping the processor through DS1401DownloadManager.StopRtp, and
 * the error check of DS1401MessageModuleHelper. What the tests observe is the messages in
 * host.Messages together with counters and flags on the simulated unit and its accesses. Two local
 * doubles help. RecordingDriver wraps the host's driver, remembers the last ClibAccess it opened
 * and can refuse to open one. FailingPlatformAccess throws from the golden-code check, so the
 * cleanup after a failure can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Clib;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using torneTec.PlatformManagement.Platforms;
using Xunit;

namespace torneTec.PlatformManagement.Tests
{
    public class LoadAndErrorTests
    {
        /// <summary>The host's driver, with a record of the accesses it opens, and none on request.</summary>
        private class RecordingDriver : IClibAccessManagement
        {
            /// <summary>
            /// The fields are set through an object initializer. Opened holds only the most recent
            /// access; a refused request leaves it as it was.
            /// </summary>
            public ClibDriver Driver;
            public bool NoAccess;
            public ClibAccess Opened;

            public IntPtr DriverHandle { get { return Driver.DriverHandle; } }
            public IClibPlatformInfo GetPlatformInfo(int boardIndex) { return Driver.GetPlatformInfo(boardIndex); }
            public IClibPlatformAccess CreatePlatformAccess(IClibPlatformInfo info) { return Driver.CreatePlatformAccess(info); }
            /// <summary>
            /// The assignment expression yields the cast access, so the caller gets the same object
            /// that is recorded. With NoAccess set, null is returned and nothing is recorded.
            /// </summary>
            public IClibAccess CreateClibAccess(string name) { return NoAccess ? null : Opened = (ClibAccess)Driver.CreateClibAccess(name); }
        }

        /// <summary>A platform access whose golden-code check fails.</summary>
        private class FailingPlatformAccess : IClibPlatformAccess
        {
            public IClibAccess ClibAccess { get; private set; }
            public void ReplaceClibAccess(IClibAccess access) { ClibAccess = access; }
            public void UnsetClibAccess() { ClibAccess = null; }
            /// <summary>
            /// The code 7 only has to reach the caller; the test checks cleanup, not the code.
            /// </summary>
            public IEnumerable<IClibAccessMessage> IsGoldenCodeBooted() { throw new ClibAccessException(7); }
        }

        /// <summary>
        /// Builds the download manager directly. It gets a loader for the unit's board, the host's
        /// platform and messages, a progress handler that does nothing, and a platform access
        /// already connected to the unit. The driver handle is a parameter so that a test can pass
        /// IntPtr.Zero. The access comes back through out, so StopRtp can be called with it.
        /// </summary>
        private static DS1401DownloadManager Stopper(Host host, IntPtr driverHandle, out IClibPlatformAccess access)
        {
            access = host.Driver.CreatePlatformAccess(host.Driver.GetPlatformInfo(host.Unit.BoardIndex));
            return new DS1401DownloadManager(new DS1401Loader(host.Unit.BoardIndex), host.Platform, host.Messages, (s, e) => { }, access, driverHandle);
        }

        [Fact]
        public void LoadPutsTheFileOnTheUnitAndListsIt()
        {
            var host = new Host();
            var platform = host.Created();
            var file = Path.GetTempFileName();
            // A 3000-byte file of zeros is enough; the test checks only where the file goes and
            // how the processor and the list change.
            File.WriteAllBytes(file, new byte[3000]);
            var application = platform.LoadRTApplication(file, LoadOption.Flash);
            Assert.Equal(Path.GetFileName(file), application.Name);
            Assert.Equal(ProcessorState.Running, host.Unit.ProcessorState);
            // DownloadProgress is set only by DownloadManager_DownloadProgressed, so 100 means
            // that the last progress event reported 100 percent.
            Assert.Equal(100, platform.DownloadProgress);
            Assert.Empty(host.Messages.Messages);
            platform.LoadRTApplication(file, LoadOption.Flash);
            // The second load finds the processor running, so exactly one InfoResetting is
            // reported. The list still holds one entry, because LoadRTApplication drops any
            // application with the same full path before adding the new one.
            Assert.IsType<InfoResetting>(host.Messages.Messages.Single());
            Assert.Equal(application.Name, platform.RTApplications.Single().Name);
            Assert.Equal(application.Name, platform.RTApplication);
            File.Delete(file);
            // The base checks File.Exists before any download, so a deleted file gives null and a
            // "does not exist" message.
            Assert.Null(platform.LoadRTApplication(file, LoadOption.Flash));
            Assert.Contains("does not exist", host.Messages.Messages.Last().ToString());
        }

        [Fact]
        public void StopRtpResetsARunningProcessorAndReportsAFailedReset()
        {
            var host = new Host();
            IClibPlatformAccess access;
            var stopper = Stopper(host, host.Driver.DriverHandle, out access);
            // An Idle processor needs no reset: StopRtp succeeds and Resets stays 0.
            Assert.True(stopper.StopRtp(access, host.Driver.DriverHandle));
            Assert.Equal(0, host.Unit.Resets);
            // The simulated reset puts the processor back to Idle, which is why Running is set
            // again before the third call.
            host.Unit.ProcessorState = ProcessorState.Running;
            Assert.True(stopper.StopRtp(access, host.Driver.DriverHandle));
            Assert.Equal(1, host.Unit.Resets);
            Assert.False(host.Unit.Locked);
            Assert.Contains("Lab1", Assert.IsType<InfoResetting>(host.Messages.Messages.Single()).Text);
            host.Unit.ProcessorState = ProcessorState.Running;
            // A nonzero ResetErrorCode makes ResetDSP throw ClibAccessException(-17). StopRtp then
            // returns false and reports a ClibError that carries -17, and the board is still
            // unlocked afterwards.
            host.Unit.ResetErrorCode = -17;
            Assert.False(stopper.StopRtp(access, host.Driver.DriverHandle));
            Assert.Equal(-17, Assert.IsType<ClibError>(host.Messages.Messages.Last()).DspErrorCode);
            Assert.False(host.Unit.Locked);
        }

        [Fact]
        public void StopRtpDoesNotResetWhenTheLoaderFailsToInitialise()
        {
            var host = new Host();
            IClibPlatformAccess access;
            // With a zero driver handle the loader fails to initialise, and no reset happens even
            // though the processor is running.
            var stopper = Stopper(host, IntPtr.Zero, out access);
            host.Unit.ProcessorState = ProcessorState.Running;
            Assert.False(stopper.StopRtp(access, IntPtr.Zero));
            Assert.Equal(0, host.Unit.Resets);
        }

        [Fact]
        public void CheckForErrorsShowsCommonAndGoldenCodeMessagesTogether()
        {
            var host = new Host();
            host.Unit.PendingErrors.Add("watchdog timeout");
            host.Unit.GoldenCodeBooted = true;
            // A pending error and the golden-code warning must arrive as a single message, not as
            // two.
            host.Created().CheckForErrors();
            var shown = host.Messages.Messages.Single().ToString();
            Assert.Contains("watchdog timeout", shown);
            Assert.Contains("golden code", shown);
        }

        [Fact]
        public void CheckErrorShowsNothingWhenDisabledWithoutInfoOrAccess()
        {
            var host = new Host();
            host.Unit.PendingErrors.Add("watchdog timeout");
            var driver = new RecordingDriver { Driver = host.Driver };
            // The helper starts with a platform access that has no ClibAccess.
            var helper = new DS1401MessageModuleHelper(host.Messages, "Lab1", host.Unit.BoardIndex, new ClibPlatformAccess());
            helper.Enabled = false;
            // Disabled: no access is opened.
            helper.CheckError(driver);
            Assert.Null(driver.Opened);
            helper.Enabled = true;
            driver.NoAccess = true;
            // Refused access: nothing is shown.
            helper.CheckError(driver);
            host.Unit.Plugged = false;
            driver.NoAccess = false;
            // Unplugged: the driver gives no platform info, and no access is opened.
            helper.CheckError(driver);
            Assert.Null(driver.Opened);
            Assert.Empty(host.Messages.Messages);
        }

        [Fact]
        public void CheckErrorUnsetsAndDisposesTheAccessAlsoWhenACheckThrows()
        {
            var host = new Host();
            var driver = new RecordingDriver { Driver = host.Driver };
            var platformAccess = new ClibPlatformAccess();
            // After a normal check the helper unsets its platform access and disposes the
            // ClibAccess it opened.
            new DS1401MessageModuleHelper(host.Messages, "Lab1", host.Unit.BoardIndex, platformAccess).CheckError(driver);
            Assert.Null(platformAccess.ClibAccess);
            Assert.True(driver.Opened.Disposed);
            var failing = new FailingPlatformAccess();
            var helper = new DS1401MessageModuleHelper(host.Messages, "Lab1", host.Unit.BoardIndex, failing);
            // Here the golden-code check throws. The exception reaches the caller, but the access
            // is still unset and disposed. driver.Opened now refers to the access opened by this
            // second call.
            Assert.Throws<ClibAccessException>(() => helper.CheckError(driver));
            Assert.Null(failing.ClibAccess);
            Assert.True(driver.Opened.Disposed);
        }
    }
}
