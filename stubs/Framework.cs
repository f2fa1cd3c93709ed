// Stand-in for the platform management framework that loads the DS1401 plug-in: its message
// window, automation helpers, download manager, loader, message module helper, register info
// and features. Only the members that src/ calls, written from its calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

using torneTec.Clib;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.Messages;

namespace torneTec.Common.MessageHandler.MessageWrapper
{
    public interface IMessageWrapper
    {
        void Submit(object message);
    }

    /// <summary>The host's message window: keeps each message and writes it to the console.</summary>
    public class MessageWrapper : IMessageWrapper
    {
        public readonly List<object> Messages = new List<object>();

        public void Submit(object message)
        {
            Messages.Add(message);
            Console.WriteLine("  [message] " + message);
        }
    }
}

namespace torneTec.Common.Automation
{
    /// <summary>Runs automation calls on a thread of its own and hands back their results.</summary>
    public class STAInvoker
    {
        public delegate T STACallWrapper<T>();
        public delegate void STACallWrapperVoid<T>(T value);

        private readonly BlockingCollection<Action> m_Calls = new BlockingCollection<Action>();
        private readonly Thread m_Thread;

        public STAInvoker()
        {
            m_Thread = new Thread(() => { foreach (var call in m_Calls.GetConsumingEnumerable()) call(); });
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        public bool InvokeRequired { get { return Thread.CurrentThread != m_Thread; } }

        public T Call<T>(STACallWrapper<T> call)
        {
            T result = default(T);
            Run(() => result = call());
            return result;
        }

        public void Call<T>(STACallWrapperVoid<T> call, T value)
        {
            Run(() => call(value));
        }

        /// <summary>Runs the call on the invoker's thread, blocks until it ends and rethrows what it threw.</summary>
        private void Run(Action call)
        {
            if (!InvokeRequired)
            {
                call();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                m_Calls.Add(() =>
                {
                    try { call(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                error.Throw();
            }
        }
    }

    /// <summary>Marks the current thread as serving automation until disposed.</summary>
    public sealed class AutomationFlag : IDisposable
    {
        [ThreadStatic]
        private static bool s_Set;
        private readonly bool m_Previous;

        public AutomationFlag(bool set)
        {
            m_Previous = s_Set;
            s_Set = set;
        }

        public static bool IsSet { get { return s_Set; } }

        public void Dispose() { s_Set = m_Previous; }
    }
}

namespace torneTec.PlatformManagement.Automation
{
    public interface IPmMABXBoardDetails
    {
        int PortAddress { get; }
        string ProcessorType { get; }
        ProcessorState ProcessorState { get; }
        double ProcessorFrequency { get; }
        int SerialNumber { get; }
        string BoardVersion { get; }
        double BusFrequency { get; }
        double BatteryVoltage { get; }
        double BoardTemperature { get; }
        double ProcessorTemperature { get; }
    }

    public interface IPmMABXMemoryInfo
    {
        int GlobalRAMSize { get; }
        int LocalRAMSize { get; }
        int FlashEPROMSize { get; }
    }

    public interface IPmMABXRegisterInfo
    {
        string NetClient { get; set; }
        PlatformType Type { get; }
    }

    /// <summary>Board values read from the platform's unit.</summary>
    public class BaseBoardDetails
    {
        private readonly PhsBasePlatformNG m_Platform;

        public BaseBoardDetails(IPlatformObject platform) { m_Platform = (PhsBasePlatformNG)platform; }

        protected void ThrowIfNotAccessible() { m_Platform.AccessibleUnit(); }

        public int PortAddress { get { return m_Platform.AccessibleUnit().PortAddress; } }
        public string ProcessorType { get { return m_Platform.AccessibleUnit().ProcessorType; } }
        public ProcessorState ProcessorState { get { return m_Platform.AccessibleUnit().ProcessorState; } }
        public double ProcessorFrequency { get { return m_Platform.AccessibleUnit().ProcessorFrequency; } }
        public int SerialNumber { get { return m_Platform.AccessibleUnit().SerialNumber; } }
        public string BoardVersion { get { return m_Platform.AccessibleUnit().BoardVersion; } }
        public double BusFrequency { get { return m_Platform.AccessibleUnit().BusFrequency; } }
    }

    /// <summary>Memory sizes read from the platform's unit.</summary>
    public class BaseMemoryInfo
    {
        private readonly PhsBasePlatformNG m_Platform;

        public BaseMemoryInfo(IPlatformObject platform) { m_Platform = (PhsBasePlatformNG)platform; }

        protected void ThrowIfNotAccessible() { m_Platform.AccessibleUnit(); }

        public int GlobalRAMSize { get { return m_Platform.AccessibleUnit().GlobalRAMSize; } }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Messages
{
    /// <summary>A message for the host's message window.</summary>
    public class PlatformMessage
    {
        public PlatformMessage(string text) { Text = text; }

        public string Text { get; private set; }
        public string ModuleName { get; set; }

        public override string ToString() { return ModuleName + ": " + Text; }
    }

    public class InfoResetting : PlatformMessage
    {
        public InfoResetting(string poName)
            : base("Info: resetting the real-time processor of " + poName + ".") { }
    }

    public class ClibError : PlatformMessage
    {
        public ClibError(int dspErrorCode)
            : base("Error: a CLib call failed with DSP error code " + dspErrorCode + ".")
        {
            DspErrorCode = dspErrorCode;
        }

        public int DspErrorCode { get; private set; }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.RegisterInfo
{
    public abstract class RegisterInfoBase
    {
        public abstract PlatformType Type { get; }

        /// <summary>The NetClient register value, kept in memory by the stand-in.</summary>
        public string NetClient { get; set; }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Utils
{
    /// <summary>Checks a unit for errors and shows them in the host's message window.</summary>
    public abstract class MessageModuleHelper : IDisposable
    {
        private readonly IMessageWrapper m_MsgWrapper;
        private readonly string m_PoName;

        /// <param name="multiprocessor">the stand-in serves single-processor units only</param>
        protected MessageModuleHelper(IMessageWrapper msgWrapper, string poName, int boardIndex, IClibPlatformAccess platformAccess, bool multiprocessor)
        {
            m_MsgWrapper = msgWrapper;
            m_PoName = poName;
            BoardIndex = boardIndex;
            PlatformAccess = platformAccess;
            Enabled = true;
        }

        public bool Enabled { get; set; }
        public int BoardIndex { get; private set; }
        public IClibPlatformAccess PlatformAccess { get; private set; }

        /// <summary>Reads the pending error messages of the unit that the access is connected to.</summary>
        protected List<IClibAccessMessage> CheckCommonErrors(IClibPlatformAccess platformAccess)
        {
            return ((ClibAccess)platformAccess.ClibAccess).Unit.PendingErrors
                .Select(text => (IClibAccessMessage)new ClibAccessMessage(text)).ToList();
        }

        /// <summary>Shows all the messages in one entry of the message window.</summary>
        protected void ShowErrorMessages(List<IClibAccessMessage> messages)
        {
            if (messages.Count > 0)
            {
                var text = string.Join(" | ", messages.Select(m => m.Text));
                m_MsgWrapper.Submit(BasePlatformNG.NewMessageWithModuleName(new PlatformMessage(text), m_PoName));
            }
        }

        public abstract void CheckError(IClibAccessManagement clibAccessMgmt);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.DownloadManager
{
    public class RtaLoadProgressEventArgs : EventArgs
    {
        public RtaLoadProgressEventArgs(int percent) { Percent = percent; }

        public int Percent { get; private set; }
    }

    public interface IPNGLoader
    {
        bool InitLoader(IntPtr driverHandle, Func<IClibAccess> getAccess);
        bool Load(string applicationFullPath, LoadOption options, Action<int> progress);
    }

    public interface IPNGDownloadManager
    {
        bool Download(string applicationFullPath, LoadOption options);
    }

    /// <summary>Downloads an application: stops the processor, then hands the file to the loader.</summary>
    public abstract class PhsDownloadManager : IPNGDownloadManager
    {
        private readonly EventHandler<RtaLoadProgressEventArgs> m_Progress;
        private readonly IClibPlatformAccess m_PlatformAccess;
        private readonly IntPtr m_DriverHandle;

        protected PhsDownloadManager(IPNGLoader loader, IPlatformObject platform, MessageWrapper msgWrapper,
            EventHandler<RtaLoadProgressEventArgs> progressEventHandler, IClibPlatformAccess platformAccess, IntPtr driverHandle)
        {
            Loader = loader;
            OwnerPlatform = (BasePlatform)platform;
            MessageWrapper = msgWrapper;
            m_Progress = progressEventHandler;
            m_PlatformAccess = platformAccess;
            m_DriverHandle = driverHandle;
        }

        protected IPNGLoader Loader { get; private set; }
        protected MessageWrapper MessageWrapper { get; private set; }
        protected BasePlatform OwnerPlatform { get; private set; }

        public abstract bool StopRtp(IClibPlatformAccess platformAccess, IntPtr driverHandle);

        protected bool IsRunning(IClibPlatformAccess platformAccess)
        {
            return ((ClibAccess)platformAccess.ClibAccess).Unit.ProcessorState == ProcessorState.Running;
        }

        public bool Download(string applicationFullPath, LoadOption options)
        {
            if (!StopRtp(m_PlatformAccess, m_DriverHandle)
                || !Loader.InitLoader(m_DriverHandle, () => m_PlatformAccess.ClibAccess))
            {
                return false;
            }
            return Loader.Load(applicationFullPath, options,
                percent => m_Progress(OwnerPlatform, new RtaLoadProgressEventArgs(percent)));
        }
    }

    /// <summary>The host's DS1401 loader: puts an application file on the unit that its CLib access reaches.</summary>
    public class DS1401Loader : IPNGLoader
    {
        private readonly int m_BoardIndex;
        private Func<IClibAccess> m_GetAccess;

        public DS1401Loader(int boardIndex) { m_BoardIndex = boardIndex; }

        public bool InitLoader(IntPtr driverHandle, Func<IClibAccess> getAccess)
        {
            m_GetAccess = getAccess;
            var access = getAccess() as ClibAccess;
            return driverHandle != IntPtr.Zero && access != null && access.Unit.BoardIndex == m_BoardIndex;
        }

        public bool Load(string applicationFullPath, LoadOption options, Action<int> progress)
        {
            var unit = ((ClibAccess)m_GetAccess()).Unit;
            byte[] image = File.ReadAllBytes(applicationFullPath);
            for (long sent = 0; sent < image.Length; sent += 1024)
            {
                progress((int)(sent * 100 / image.Length));
            }
            progress(100);
            unit.Application = Path.GetFileName(applicationFullPath);
            if ((options & LoadOption.Flash) != 0)
            {
                unit.FlashApplication = unit.Application;
            }
            unit.ProcessorState = ProcessorState.Running;
            return true;
        }
    }
}

namespace torneTec.PlatformManagement
{
    /// <summary>The host's feature manager, which is also its object factory.</summary>
    public class FeatureManager : IFeatureManager, IObjectFactory
    {
        public readonly Dictionary<string, object> Features = new Dictionary<string, object>();
        /// <summary>Constructors by qualified type name, each given the board index.</summary>
        public readonly Dictionary<string, Func<int, object>> Types = new Dictionary<string, Func<int, object>>();

        public object GetFeature(string name)
        {
            object feature;
            Features.TryGetValue(name, out feature);
            return feature;
        }

        public T CreateFromQualifiedName<T>(string qualifiedName, bool throwOnError, int boardIndex)
        {
            Func<int, object> create;
            if (Types.TryGetValue(qualifiedName, out create))
            {
                return (T)create(boardIndex);
            }
            if (throwOnError)
            {
                throw new KeyNotFoundException(qualifiedName);
            }
            return default(T);
        }
    }

    /// <summary>The host's flash management: clears the flash of a platform's unit.</summary>
    public class FlashManagementProvider : IFlashManagementProvider
    {
        public void ClearFlash(IPlatformObject platform)
        {
            var unit = ((PhsBasePlatformNG)platform).Unit;
            if (unit != null)
            {
                unit.FlashApplication = null;
                Console.WriteLine("  flash of " + ((BasePlatform)platform).PoName + " cleared");
            }
        }
    }

    /// <summary>The host's USB flight recorder: would open the recorder's folder in a file browser.</summary>
    public class UsbFlightRecorderProvider : IUsbFlightRecorderProvider
    {
        public string OpenedFolder { get; private set; }

        public void ExploreToUSBFlightRecorder(IPlatformObject platform)
        {
            OpenedFolder = Path.Combine(Path.GetTempPath(), "FlightRecorder", ((BasePlatform)platform).PoName);
            Console.WriteLine("  would open the USB flight recorder folder " + OpenedFolder);
        }
    }
}
