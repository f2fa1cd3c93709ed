// Stand-in for the interface definitions of the platform management framework and of its CLib
// driver access layer. Only the types and members that src/ uses, written from its calls.
using System;
using System.Collections.Generic;

namespace torneTec.InterfaceDefinitions.PlatformManagement
{
    /// <summary>Marks an object of the platform tree: a platform or an IO board.</summary>
    public interface IPlatformObject
    {
    }

    /// <summary>What the host hands to a new platform object.</summary>
    public interface IPlatformCreationInfo
    {
        int BoardIndex { get; }
        ClibAccess.IClibAccessManagement ClibAccessManagement { get; }
        torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper MessageWrapper { get; }
    }

    /// <summary>Creates objects by their qualified type name.</summary>
    public interface IObjectFactory
    {
        T CreateFromQualifiedName<T>(string qualifiedName, bool throwOnError, int boardIndex);
    }

    /// <summary>Qualified type names known to the object factory.</summary>
    public static class ObjectFactoryTypeNames
    {
        public const string DS1401Loader = "torneTec.PlatformManagement.Loaders.DS1401Loader";
    }

    /// <summary>A node of the platform tree.</summary>
    public interface IHardwareNode
    {
        string Name { get; }
        IEnumerable<IHardwareNode> Children { get; }
    }

    public enum PlatformType
    {
        PtDS1401 = 1401,
        DS1401 = PtDS1401,
    }

    public enum PlatformInformation
    {
        piPlatformName,
        piHardwareConnectionState,
        piDynamicApplicationMemory,
        piHardwarePlatformType,
    }

    public enum ConnectionState { Disconnected, Connected }

    public enum PlugState { Plugged, Unplugged }

    public enum ProcessorState { Offline, Idle, Running, Restarting, Stopped }

    [Flags]
    public enum LoadOption { None = 0, Flash = 1 }

    [Flags]
    public enum FlashOption { FO_TRC = 1, FO_RTA = 2, FO_MAP = 4, FO_IMG = 8 }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.Internal
{
    /// <summary>The host's feature manager: optional features by name.</summary>
    public interface IFeatureManager
    {
        object GetFeature(string name);
    }

    public interface IFlashManagementProvider
    {
        void ClearFlash(IPlatformObject platform);
    }

    public interface IUsbFlightRecorderProvider
    {
        void ExploreToUSBFlightRecorder(IPlatformObject platform);
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces
{
    public interface IApplicationSupportingPlatform
    {
    }

    public interface IRTApplicationSupportingPlatform : IApplicationSupportingPlatform
    {
    }

    public interface IRealTimeApplication
    {
        string Name { get; }
        string FullPath { get; }
    }

    public interface IRealTimeApplications : IEnumerable<IRealTimeApplication>
    {
    }

    public interface IIOBoard
    {
        string Name { get; }
    }

    public interface IIOBoardSupportingPlatform
    {
        IEnumerable<IIOBoard> IOBoards { get; }
    }

    public interface IFlashSupportingPlatform
    {
        FlashOption Options { get; }
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess
{
    /// <summary>The CLib driver: finds units and opens accesses to them.</summary>
    public interface IClibAccessManagement
    {
        IntPtr DriverHandle { get; }
        IClibPlatformInfo GetPlatformInfo(int boardIndex);
        IClibAccess CreateClibAccess(string name);
        IClibPlatformAccess CreatePlatformAccess(IClibPlatformInfo platformInfo);
    }

    /// <summary>Describes one unit that the driver found.</summary>
    public interface IClibPlatformInfo
    {
    }

    /// <summary>One access to a unit through the driver.</summary>
    public interface IClibAccess
    {
        void ConnectToPlatform(IClibPlatformInfo platformInfo);
        void LockBoard();
        void ResetDSP();
        void UnlockBoard();
    }

    /// <summary>A platform's handle on its current CLib access.</summary>
    public interface IClibPlatformAccess
    {
        IClibAccess ClibAccess { get; }
        void ReplaceClibAccess(IClibAccess access);
        void UnsetClibAccess();
        IEnumerable<IClibAccessMessage> IsGoldenCodeBooted();
    }

    /// <summary>A message that the driver reads from a unit.</summary>
    public interface IClibAccessMessage
    {
        string Text { get; }
    }

    /// <summary>A CLib call failed on the unit.</summary>
    public class ClibAccessException : Exception
    {
        public ClibAccessException(int dspErrorCode)
            : base("CLib call failed with DSP error " + dspErrorCode)
        {
            DspErrorCode = dspErrorCode;
        }

        public int DspErrorCode { get; private set; }
    }
}
