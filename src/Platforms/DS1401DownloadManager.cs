/*
 * Specialises the shared download manager for a DS1401 board by overriding only how its real-time
 * processor is stopped. A processor that is not running counts as already stopped. A running one
 * is reset: the board is locked, the DSP is reset, and the board is unlocked again. CLib failures
 * are reported as messages instead of exceptions, and the boolean result tells the caller whether
 * the stop succeeded.
 */
using System;

using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;

namespace torneTec.PlatformManagement.Platforms
{
    /// <summary>
    ///   This class implements the download for a DS1401 system
    /// </summary>
    public sealed class DS1401DownloadManager : PhsDownloadManager
    {
        /// <summary>
        ///   Initializes a new instance of the DS1401DownloadManager class.
        /// </summary>
        public DS1401DownloadManager(
          IPNGLoader loader,
          IPlatformObject platform,
          MessageWrapper msgWrapper,
          EventHandler<RtaLoadProgressEventArgs> progressEventHandler,
          IClibPlatformAccess platformAccess,
          IntPtr driverHandle)
          : base(loader, platform, msgWrapper, progressEventHandler, platformAccess, driverHandle)
        {
        }

        /// <summary>
        ///   Stops real-time processor
        /// </summary>
        /// <param name="platformAccess">
        ///   The IClibPlatformAccess used to execute CLib functions.
        /// </param>
        public override bool StopRtp(IClibPlatformAccess platformAccess, IntPtr driverHandle)
        {
            bool done = false;

            // If the processor is not running, nothing on the board is changed and the method
            // returns true at once.
            if (IsRunning(platformAccess))
            {
                MessageWrapper.Submit(BasePlatformNG.NewMessageWithModuleName(new InfoResetting(OwnerPlatform.PoName), OwnerPlatform.PoName));
                // The lambda reads platformAccess.ClibAccess each time the loader calls it, so the
                // loader sees the current access object and not one fixed here. If initialisation
                // fails, done stays false and the method returns false without a further message.
                bool loaderInitialized = Loader.InitLoader(driverHandle, () => { return platformAccess.ClibAccess; });
                if (loaderInitialized)
                {
                    try
                    {
                        platformAccess.ClibAccess.LockBoard();
                        platformAccess.ClibAccess.ResetDSP();
                        done = true;
                    }
                    catch (ClibAccessException e)
                    {
                        // A CLib failure while locking or resetting leaves done false, and the DSP
                        // error code is reported under this platform's name. Other exception types
                        // are not caught here.
                        MessageWrapper.Submit(BasePlatformNG.NewMessageWithModuleName(new ClibError(e.DspErrorCode), OwnerPlatform.PoName));
                    }
                    finally
                    {
                        // Runs whether the reset succeeded, failed with a CLib error, or threw
                        // something else.
                        platformAccess.ClibAccess.UnlockBoard();
                    }
                }
            }
            else
            {
                done = true;
            }

            return done;
        }
    }
}
