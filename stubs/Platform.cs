// Stand-in for the platform base classes of the platform management framework and the objects
// of its platform tree. Only the members that src/ overrides or calls, plus one public entry per
// protected member that the host calls, so that the example and the tests reach the overrides
// the way the host would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using torneTec.Clib;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using MessageWrapper = torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper;

namespace torneTec.PlatformManagement
{
    public abstract class BasePlatform : IPlatformObject, IDisposable
    {
        protected BasePlatform(string poName) { PoName = poName; }

        public string PoName { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public abstract class BasePlatformNG : BasePlatform
    {
        protected BasePlatformNG(string poName) : base(poName) { }

        public static PlatformMessage NewMessageWithModuleName(PlatformMessage message, string moduleName)
        {
            message.ModuleName = moduleName;
            return message;
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects
{
    public class PlatformCreationInfo : IPlatformCreationInfo
    {
        public PlatformCreationInfo(int boardIndex, IClibAccessManagement clibAccessManagement, MessageWrapper messageWrapper)
        {
            BoardIndex = boardIndex;
            ClibAccessManagement = clibAccessManagement;
            MessageWrapper = messageWrapper;
        }

        public int BoardIndex { get; private set; }
        public IClibAccessManagement ClibAccessManagement { get; private set; }
        public MessageWrapper MessageWrapper { get; private set; }
    }

    /// <summary>A platform connected to its unit through the CLib driver.</summary>
    public abstract class PhsBasePlatformNG : BasePlatformNG, IRTApplicationSupportingPlatform
    {
        protected List<IPlatformObject> ioPlatforms = new List<IPlatformObject>();
        protected IClibAccessManagement clibAccessMgmt;
        protected MessageModuleHelper messageModuleHelper;
        private ConnectionState m_ConnectionState = ConnectionState.Disconnected;
        private DateTime m_LastVerification;
        private IRealTimeApplications m_RTApplications = new RealTimeApplications();

        protected PhsBasePlatformNG(IPlatformCreationInfo creationInfos, string platformName)
            : base(platformName)
        {
            if (null != creationInfos)
            {
                BoardIndexInternal = creationInfos.BoardIndex;
                clibAccessMgmt = creationInfos.ClibAccessManagement;
                MessageWrapper = creationInfos.MessageWrapper;
            }
        }

        #region state

        protected IFeatureManager FeatureManager { get; private set; }
        protected object XmlParserInternal { get; private set; }
        protected int BoardIndexInternal { get; private set; }
        protected MessageWrapper MessageWrapper { get; private set; }
        protected string PlatformNameInternal { get { return PoName; } }
        protected ConnectionState HardwareConnectionStateInternal { get { return m_ConnectionState; } }
        protected PlugState PlugStateInternal { get { return null == Unit ? PlugState.Unplugged : PlugState.Plugged; } }
        protected ProcessorState ProcessorStateInternal
        {
            get
            {
                var unit = m_ConnectionState == ConnectionState.Connected ? Unit : null;
                return null == unit ? ProcessorState.Offline : unit.ProcessorState;
            }
        }
        protected string RTApplicationInFlash { get { var unit = Unit; return null == unit ? null : unit.FlashApplication; } }

        /// <summary>The unit behind the driver, null while it is unplugged.</summary>
        internal DS1401Unit Unit
        {
            get { var info = GetClibPlatformInfo() as ClibPlatformInfo; return null == info ? null : info.Unit; }
        }

        /// <summary>The unit, or the access error of a platform that is not connected.</summary>
        internal DS1401Unit AccessibleUnit()
        {
            var unit = IsConnected ? Unit : null;
            if (null == unit)
            {
                throw new InvalidOperationException(PoName + " is not accessible: connect to it first.");
            }
            return unit;
        }

        protected IClibPlatformInfo GetClibPlatformInfo()
        {
            return null == clibAccessMgmt ? null : clibAccessMgmt.GetPlatformInfo(BoardIndexInternal);
        }

        #endregion

        #region members for the platform to fill

        protected abstract PlatformType PlatformTypeInternal { get; }
        protected abstract int GetSubModuleNumber();
        protected abstract string DisplayNameInternal { get; }
        protected abstract double VerficationTimespan { get; }
        protected abstract IEnumerable<string> BoardProperties { get; }
        public abstract IEnumerable<string> DynamicBoardProperties { get; }
        public abstract string PlatformNodes { get; }
        public abstract string RTApplication { get; }
        protected abstract PlatformNodesBuilder NewPlatformNodesBuilder();
        protected abstract object NewAutomationFacade();
        protected abstract IPNGLoader CreateLoaderWrapper();
        protected abstract IPNGDownloadManager NewDownloadManager();
        protected abstract void CreateMessageModuleHelper();

        #endregion

        #region base behaviour

        public virtual bool Create(object featureManager, object configuration)
        {
            FeatureManager = featureManager as IFeatureManager;
            XmlParserInternal = configuration;
            return null != FeatureManager && null != clibAccessMgmt;
        }

        /// <param name="runningState">the stand-in leaves the processor as it is</param>
        protected virtual void ConnectToHardware(int runningState)
        {
            if (null != GetClibPlatformInfo())
            {
                m_ConnectionState = ConnectionState.Connected;
                m_LastVerification = DateTime.Now;
            }
        }

        protected virtual void DisconnectFromHardware()
        {
            m_ConnectionState = ConnectionState.Disconnected;
        }

        /// <summary>The IO boards of a connected unit.</summary>
        protected IEnumerable<IPlatformObject> GetIOPlatforms()
        {
            var unit = Unit;
            if (m_ConnectionState != ConnectionState.Connected || null == unit)
            {
                return new List<IPlatformObject>();
            }
            return unit.IOBoards.Select(name => (IPlatformObject)new IOBoard(name)).ToList();
        }

        protected void DestroyIOPlatforms()
        {
            ioPlatforms.Clear();
        }

        protected virtual object GetPlatformInformationInternal(PlatformInformation poInformation)
        {
            return poInformation == PlatformInformation.piPlatformName ? PlatformNameInternal : null;
        }

        protected virtual bool HasPlatformInformationInternal(PlatformInformation poInformation)
        {
            return poInformation == PlatformInformation.piPlatformName;
        }

        public virtual object InvokeMenuCommand(object source, int commandId)
        {
            return null;
        }

        /// <summary>The base enables its items while the platform is connected.</summary>
        public virtual bool GetMenuItemEnabled(object source, int commandId)
        {
            return IsConnected;
        }

        public virtual IRealTimeApplications RTApplications
        {
            get { return m_RTApplications; }
            set { m_RTApplications = value; }
        }

        /// <summary>Loads the file through the platform's download manager and lists the application.</summary>
        public virtual IRealTimeApplication LoadRTApplication(string applicationFullPath, LoadOption options)
        {
            if (!File.Exists(applicationFullPath))
            {
                MessageWrapper.Submit(NewMessageWithModuleName(
                    new PlatformMessage("Error: the application file " + applicationFullPath + " does not exist."), PoName));
                return null;
            }
            var downloadManager = NewDownloadManager();
            if (null == downloadManager || !downloadManager.Download(applicationFullPath, options))
            {
                return null;
            }
            var application = new RealTimeApplication(applicationFullPath);
            var applications = new RealTimeApplications();
            applications.AddRange(RTApplications.Where(a => a.FullPath != application.FullPath));
            applications.Add(application);
            RTApplications = applications;
            return application;
        }

        protected void DownloadManager_DownloadProgressed(object sender, RtaLoadProgressEventArgs e)
        {
            DownloadProgress = e.Percent;
            Console.WriteLine("  download progress: " + e.Percent + "%");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && null != messageModuleHelper)
            {
                messageModuleHelper.Dispose();
                messageModuleHelper = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region public entries of the host

        public PlatformType PlatformType { get { return PlatformTypeInternal; } }
        public int SubModuleNumber { get { return GetSubModuleNumber(); } }
        public string DisplayName { get { return DisplayNameInternal; } }
        public IEnumerable<string> Properties { get { return BoardProperties; } }
        public object AutomationFacade { get { return NewAutomationFacade(); } }
        public int DownloadProgress { get; private set; }

        public void Connect(int runningState) { ConnectToHardware(runningState); }

        public void Disconnect() { DisconnectFromHardware(); }

        /// <summary>Re-verifies the connection at most every VerficationTimespan ms.</summary>
        public bool IsConnected
        {
            get
            {
                if (m_ConnectionState == ConnectionState.Connected
                    && (DateTime.Now - m_LastVerification).TotalMilliseconds >= VerficationTimespan)
                {
                    m_LastVerification = DateTime.Now;
                    if (null == GetClibPlatformInfo())
                    {
                        DisconnectFromHardware();
                    }
                }
                return m_ConnectionState == ConnectionState.Connected;
            }
        }

        public IEnumerable<IHardwareNode> BuildPlatformNodes() { return NewPlatformNodesBuilder().Build(); }

        public object GetPlatformInformation(PlatformInformation poInformation) { return GetPlatformInformationInternal(poInformation); }

        public bool HasPlatformInformation(PlatformInformation poInformation) { return HasPlatformInformationInternal(poInformation); }

        /// <summary>The host's error check: the platform's message module helper checks the unit.</summary>
        public void CheckForErrors()
        {
            if (null == messageModuleHelper)
            {
                CreateMessageModuleHelper();
            }
            messageModuleHelper.CheckError(clibAccessMgmt);
        }

        #endregion
    }

    /// <summary>Builds the platform's tree nodes from a layout of nested &lt;Node Name="..."/&gt; elements.</summary>
    public class PlatformNodesBuilder
    {
        private readonly string m_Layout;

        /// <param name="xmlParser">the stand-in parses the layout with System.Xml.Linq</param>
        public PlatformNodesBuilder(IPlatformObject platform, IFeatureManager featureManager, object xmlParser, string layout)
        {
            m_Layout = layout;
        }

        public List<IHardwareNode> Build()
        {
            return XElement.Parse(m_Layout).Elements("Node").Select(e => (IHardwareNode)new HardwareNode(e)).ToList();
        }
    }

    public class HardwareNode : IHardwareNode
    {
        public HardwareNode(XElement node)
        {
            Name = (string)node.Attribute("Name");
            Children = node.Elements("Node").Select(e => (IHardwareNode)new HardwareNode(e)).ToList();
        }

        public string Name { get; private set; }
        public IEnumerable<IHardwareNode> Children { get; private set; }
    }

    public class IOBoard : IPlatformObject, IIOBoard
    {
        public IOBoard(string name) { Name = name; }

        public string Name { get; private set; }
    }

    public class RealTimeApplication : IRealTimeApplication
    {
        public RealTimeApplication(string applicationFullPath)
        {
            FullPath = Path.GetFullPath(applicationFullPath);
            Name = Path.GetFileName(FullPath);
        }

        public string Name { get; private set; }
        public string FullPath { get; private set; }
    }

    public class RealTimeApplications : List<IRealTimeApplication>, IRealTimeApplications
    {
    }
}
