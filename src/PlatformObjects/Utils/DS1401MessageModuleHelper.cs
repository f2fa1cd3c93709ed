using System;
using System.Collections.Generic;

using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;

namespace torneTec.PlatformManagement.PlatformObjects.Utils
{
    /// <summary>
    ///   This class manages the error checking, it's the DS1401 implementation.
    /// </summary>
    public sealed class DS1401MessageModuleHelper : MessageModuleHelper
    {
        /// <summary>
        ///   Initializes a new instance of the DS1401MessageModuleHelper class.
        /// </summary>
        public DS1401MessageModuleHelper(IMessageWrapper msgWrapper, string poName, int boardIndex, IClibPlatformAccess platformAccess)
          : base(msgWrapper, poName, boardIndex, platformAccess, false)
        {
        }

        /// <summary>
        ///   Method that checks all Error Bits (General platform object)
        /// </summary>
        public override void CheckError(IClibAccessManagement clibAccessMgmt)
        {
            // A disabled helper does nothing: no platform info is fetched and no messages are
            // shown.
            if (Enabled)
            {
                IClibPlatformInfo platformInfo = clibAccessMgmt.GetPlatformInfo(BoardIndex);
                if (platformInfo != null)
                {
                    IClibAccess access = null;
                    try
                    {
                        // A null access skips every check and shows nothing, but the finally block
                        // still runs and clears the access on PlatformAccess.
                        access = clibAccessMgmt.CreateClibAccess("ChkError");
                        if (access != null)
                        {
                            // Connect to the platform. 
                            // Necessary for the call of IClibAccessInfo.GetDspModuleInfo in base.IsGoldenCodeBooted().
                            access.ConnectToPlatform(platformInfo);
                            // The checks below go through PlatformAccess, so the freshly connected
                            // access must be installed first or they would use whichever access
                            // was set before.
                            PlatformAccess.ReplaceClibAccess(access);

                            List<IClibAccessMessage> messageList = new List<IClibAccessMessage>();
                            List<IClibAccessMessage> messages = CheckCommonErrors(PlatformAccess);
                            messageList.AddRange(messages);

                            // Golden code results are appended after the common errors, so both
                            // sets appear together in one ShowErrorMessages call.
                            IEnumerable<IClibAccessMessage> goldenCodeMessages = PlatformAccess.IsGoldenCodeBooted();
                            messageList.AddRange(goldenCodeMessages);

                            ShowErrorMessages(messageList);
                        }
                    }
                    finally
                    {
                        // Unset runs before disposal so PlatformAccess never holds an access that
                        // has already been disposed, and it runs even when a check throws.
                        PlatformAccess.UnsetClibAccess();
                        IDisposable disposable = platformInfo as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                        // Access is disposed after platformInfo, and only if it was created and
                        // implements IDisposable.
                        disposable = access as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, 
        /// or resetting unmanaged resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Call base class Dispose().
            base.Dispose(disposing);
        }

        #endregion
    }
}
