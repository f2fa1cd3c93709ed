/*
 * Specializes the shared base platform for one board type: it fixes the platform type, reads the
 * submodule number, node layout and type string from resources, lists the board properties for the
 * common UI, and builds this type's automation facade, loader, message helper and download
 * manager. IO platforms are added to ioPlatforms after a successful Create and after each hardware
 * connect, and DestroyIOPlatforms runs on disconnect and on dispose; IOBoards exposes that list to
 * automation. A few platform-information items and menu command ids are answered here, and all
 * others go to the base class. The download manager needs both a platform access from
 * clibAccessMgmt and a loader from the feature manager's object factory.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement;
using PFMgmtBrowser = torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IApplicationSupportingPlatform;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Platforms.Properties;
using torneTec.PlatformManagement.Platforms.Automation;
using torneTec.PlatformManagement.PlatformObjects;
using PltMgmtRTA = torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IRealTimeApplication;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using PMOpRes = torneTec.PlatformManagement.Platforms.Properties.Resources;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using SC = System.ComponentModel;

using PltMgmtIO = torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IIOBoardSupportingPlatform;
using PltMgmtIOBoard = torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IIOBoard;
using FlashIO = torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IFlashSupportingPlatform;
using ObjFact = torneTec.InterfaceDefinitions.PlatformManagement.IObjectFactory;
using ObjFactTypes = torneTec.InterfaceDefinitions.PlatformManagement.ObjectFactoryTypeNames;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;

namespace torneTec.PlatformManagement.Platforms
{
    /// <summary>
    /// The class <i>DS1401Platform</i> represents a DS1401 hardware. It provides a lot of facilities to work with
    /// the hardware i.e. Connect to, Load RTapplications, showing properties etc via the GUI
    /// or programmable via the Automation interface.&lt;para/&gt;
    /// 
    /// </summary>
    /// <seealso cref="torneTec.PlatformManagement.PlatformObjects.PhsBasePlatformNG">PhsBasePlatformNG</seealso>
    /// <seealso cref="PFMgmtBrowser">IApplicationSupportingPlatform</seealso>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IRTApplicationSupportingPlatform))]
    [ComVisible(true)]
    public sealed class DS1401Platform : PhsBasePlatformNG, PltMgmtIO, FlashIO
    {

        #region public constructor

        /// <summary>
        /// Initializes a new instance of the class <b>DS1401Platform</b>.
        /// This constructor will not be used by the platform management framework in this version of the DLL,
        /// but will be required in the future to provide creation by copy mechanism.
        /// </summary>
        public DS1401Platform()
            : base(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class <b>DS1401Platform</b>.
        /// </summary>
        /// <param name="creationInfos">
        /// The mandatory <em>IPlatformCreationInfo</em> is provided for creation of the platform object.
        /// </param>
        /// <param name="platformName">
        /// The mandatory unique name string is associated with the platform object.
        /// </param>
        public DS1401Platform(IPlatformCreationInfo creationInfos, string platformName)
            : base(creationInfos, platformName)
        {
        }
        #endregion

        #region internal implementation

        /// <summary>
        /// The type is constant for this class, so every instance reports the same PlatformType
        /// whatever its creation info.
        /// </summary>
        protected override PlatformType PlatformTypeInternal
        {
            get { return PlatformType.DS1401; }
        }


        /// <summary>
        /// Gets the PLATFORM submodule number from the resources.&lt;para/&gt;
        /// </summary>
        protected override int GetSubModuleNumber()
        {
            // The resource string is parsed on every call, and Int32.Parse throws FormatException
            // if it is not a plain integer.
            return Int32.Parse(PMOpRes.DS_SUBMODUL);
        }


        public override bool Create(object featureManager, object configuration)
        {
            // IO platforms are only gathered when base creation succeeds; a false result leaves
            // ioPlatforms as it was and is passed back unchanged.
            var result = base.Create(featureManager, configuration);
            if (result)
                ioPlatforms.AddRange(GetIOPlatforms());//for automation
            return result;
        }

        protected override void DisconnectFromHardware()
        {
            // IO platforms are destroyed first and the base disconnect runs after, so they are
            // gone before the base connection is dropped.
            DestroyIOPlatforms();
            base.DisconnectFromHardware();
        }

        protected override void ConnectToHardware(int runningState)
        {
            // The base connection is made first, and the IO platforms are appended afterwards.
            base.ConnectToHardware(runningState);
            ioPlatforms.AddRange(GetIOPlatforms());
        }

        protected override IPNGLoader CreateLoaderWrapper()
        {
            // The feature manager is used through its object-factory interface, and the loader is
            // created by qualified type name with this board's index as the constructor argument.
            ObjFact factory = FeatureManager as ObjFact;
            return factory.CreateFromQualifiedName<IPNGLoader>(ObjFactTypes.DS1401Loader,
                                                               false, BoardIndexInternal);
        }

        #endregion internal implementation

        #region basePlatform overrides

        /// <summary>
        /// Lists all generic properties of this platform for the common UI.&lt;para/&gt;
        /// </summary>
        protected override IEnumerable<string> BoardProperties
        {
            get 
            {
                    // A new list is built on each get, so a caller that changes it does not affect
                    // later calls.
                    return new List<string>(new string[]
                        {"BusFrequency",
                        "ProcessorType",
                        "ProcessorFrequency",
                        "ProcessorState",
                        "ProcessorTemperature",
                        "FlashEPROMSize",
                        "GlobalRAMSize",
                        "VcmModuleVersion",
                        "ProcessorName",
                        "BoardTemperature",
                        "BatteryVoltage",
                        "LocalRAMSize",
                        "ApplicationName",
                        "ApplicationFullPath",
                        "ApplicationBuildDate",
                        });
            }
        }

        /// <summary>
        /// Lists all dynamic properties of this platform for the common UI.&lt;para/&gt;
        /// </summary>
        public override IEnumerable<string> DynamicBoardProperties
        {
            get
            {
                // Every name here also appears in BoardProperties; these are the entries the
                // common UI treats as changing at run time.
                return new List<string>(new string[]
                        {
                        "ApplicationName",
                        "ApplicationFullPath",
                        "ApplicationBuildDate",
                        "ProcessorState",
                        "BoardTemperature",
                        "BatteryVoltage"
                     });
            }
        }
        

        /// <summary>
        /// Gets the string representing node layout of the platform in the plaform tree.<para/>
        /// 
        /// </summary>
        public override string PlatformNodes
        {
            get
            {
                return PMOpRes.PlatformNodes;
            }
        }

        /// <summary>
        /// Gets the display name of the platform in the platform tree [hardware type].&lt;para/&gt;
        /// </summary>
        protected override string DisplayNameInternal
        {
            get
            {
                // For a platform named "Rig1" and a resource type string "T", the result is "Rig1
                // [T]".
                return this.PlatformNameInternal + " [" + PMOpRes.PlatformTypeString + "]";
            }
        }

        /// <summary>
        /// Gets the time to re-establish connection verification in the context of IsConnected in [ms].&lt;para/&gt;
        /// </summary>
        protected override double VerficationTimespan
        {
            get
            {
                // 2500 ms, so a connection check made within 2.5 seconds of the last verification
                // is not repeated.
                return 2500;
            }
        }
        #endregion

        #region hardware node tree construction

        #region customised hardware node access functions in respect to parent node and platform objects

        protected override PlatformNodesBuilder NewPlatformNodesBuilder()
        {
            // The node tree is built from the same PlatformNodes resource that the PlatformNodes
            // property returns.
            return new PlatformNodesBuilder(this, FeatureManager, XmlParserInternal,
                PMOpRes.PlatformNodes);
        }

        #endregion

        #region hardware node factory functions

        protected override object NewAutomationFacade()
        {
            // The facade is created lazily on first use and then reused; Dispose disposes it and
            // sets it to null, so a later call would build a new one.
            if (null == automationFacade)
            {
                automationFacade = new DS1401PlatformAutomation(this);
            }
            return automationFacade;
        }

        #endregion hardware node factory functions

        #endregion hardware node tree construction

        #region information provider for common UI

        /// <summary>
        /// Returns the information of the platform for the requested item, used by the common UI.&lt;para/&gt;
        /// 
        /// </summary>
        /// <param name="poInformation">the requested information item</param>
        /// <returns>the information for the requested item</returns>
        protected override object GetPlatformInformationInternal(PlatformInformation poInformation)
        {
            object result = null;

            switch (poInformation)
            {
                // The connection state is tested before the plug state: connected gives 24 even if
                // the board is marked unplugged, not connected and unplugged gives 26, and
                // anything else gives 23.
                case PlatformInformation.piHardwareConnectionState: if (base.HardwareConnectionStateInternal == ConnectionState.Connected)
                    {
                        result = 24;
                    }
                    else if (base.PlugStateInternal == PlugState.Unplugged)
                    {
                        result = 26;
                    }
                    else
                    {
                        result = 23;
                    } break;
                // Running maps to 7, Restarting to 8, Offline and Idle both to 4, and any other
                // processor state to 0.
                case PlatformInformation.piDynamicApplicationMemory: if (ProcessorStateInternal == ProcessorState.Running)
                    {
                        result = 7;
                    }
                    else if (ProcessorStateInternal == ProcessorState.Restarting)
                    {
                        result = 8;
                    }
                    else if (ProcessorStateInternal == ProcessorState.Offline || ProcessorStateInternal == ProcessorState.Idle)
                    {
                        result = 4;
                    }
                    else
                    {
                        result = 0;
                    } break;
                case PlatformInformation.piHardwarePlatformType: result = PMOpRes.PlatformTypeString; break;
                // Every other information item is answered by the base class, so its behaviour is
                // kept for them.
                default: result = base.GetPlatformInformationInternal(poInformation); break;
            }
            return result;
        }

        /// <summary>
        /// Determines whether the platform object has a dynamic information i.e. is able to return a customized information in real time depending on the state
        /// of the corresponding hardware or software resource.&lt;para/&gt;
        /// 
        /// </summary>
        /// <param name="poInformation">a <em>PlatformInformation</em> enumeration element that specify the property</param>
        protected override bool HasPlatformInformationInternal(PlatformInformation poInformation)
        {
            bool result = false;
            switch (poInformation)
            {
                // These three cases must match those handled in GetPlatformInformationInternal, so
                // that the UI asks this class for the values it computes itself.
                case PlatformInformation.piHardwareConnectionState:
                case PlatformInformation.piDynamicApplicationMemory:
                case PlatformInformation.piHardwarePlatformType:
                    result = true; break;//uses the custom implementation
                default: result = base.HasPlatformInformationInternal(poInformation); break;//uses the base class result
            }
            return result;
        }

        #endregion

        #region load operations

        public override IRealTimeApplication LoadRTApplication(string applicationFullPath, LoadOption options)
        {
            return base.LoadRTApplication(applicationFullPath, options);
        }

        #endregion load operations

        #region run time applications

        public override IRealTimeApplications RTApplications
        {
            get
            {

                return base.RTApplications;
            }
            set
            {
                base.RTApplications = value;
            }
        }

        #endregion //run time applications

        #region command collaboration

        public override object InvokeMenuCommand(object source, int commandId)
        {
            object result = null;
            IHardwareNode hwNode = source as IHardwareNode;
            // When the source is not a hardware node, no command runs, the base class is not
            // asked, and null is returned.
            if (null != hwNode)
            {
                switch (commandId)
                {
                    // Command 6 looks up the flash management feature by name and clears this
                    // platform's flash; if the feature is absent, nothing happens and null is
                    // returned.
                    case 6:
                        {
                            var flashMgmt = FeatureManager.GetFeature("FlashManagementProvider")
                                            as IFlashManagementProvider;
                            if (null != flashMgmt)
                            {
                                flashMgmt.ClearFlash(this);
                            }
                        } break;
                    // Command 11 likewise looks up the flight recorder feature and passes this
                    // platform to it, doing nothing if the feature is missing.
                    case 11:
                        {
                            var flightRecorderMgmt = FeatureManager.GetFeature("FlightRecorderProvider")
                                                    as IUsbFlightRecorderProvider;
                            if (null != flightRecorderMgmt)
                            {
                                flightRecorderMgmt.ExploreToUSBFlightRecorder(this);
                            }
                        } break;
                          
                    default:
                        {
                            // Only ids without their own case here reach the base implementation.
                            result = base.InvokeMenuCommand(source, commandId);
                        } break;
                }
            }
            return result;
        }

        public override bool GetMenuItemEnabled(object source, int commandId)
        {
            bool result = false;
            // A source that is not a hardware node always gets false, without asking the base
            // class.
            IHardwareNode hwNode = source as IHardwareNode;
            if (null != hwNode)
            {
                switch (commandId)
                {
                    // Command 2 is always enabled for hardware nodes on this platform, whatever
                    // the base class would say.
                    case 2:
                        {
                            result = true;
                        } break;
                    
                    default:
                        {
                            result = base.GetMenuItemEnabled(source, commandId);
                        } break;
                }
            }
            return result;
        }

        

        #endregion platform object collaboration

        #region automation interface

        public IEnumerable<torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IIOBoard> IOBoards
        {
            get
            {
                // Cast is deferred, so the sequence reflects the list's contents when it is
                // enumerated, and an element that is not an IIOBoard throws InvalidCastException
                // only at that point.
                return this.ioPlatforms.Cast<IIOBoard>();
            }
        }


        #endregion automaiton interface

        #region dispose pattern

        protected override void Dispose(bool disposing)
        {
            // Managed resources are released only when disposing is true; base.Dispose runs in
            // both cases, after the local clean-up.
            if (disposing)
            {
                DestroyIOPlatforms();
                if (null != automationFacade)
                {
                    ((IDisposable)automationFacade).Dispose();
                    // Clearing the field stops a second Dispose from disposing the facade twice,
                    // and lets NewAutomationFacade create a new one.
                    automationFacade = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region FlashIO

        public FlashOption Options
        {
            get
            {
                // The flags are combined bitwise, so a caller tests each one with a mask; this
                // platform reports all four.
                return FlashOption.FO_TRC
                       | FlashOption.FO_RTA
                       | FlashOption.FO_MAP
                       | FlashOption.FO_IMG;
            }
        }

        #endregion FlashIO

        public override string RTApplication
        {
            // This platform reports the application stored in flash, not the base class's
            // application value.
            get { return this.RTApplicationInFlash; }
        }

        protected override void CreateMessageModuleHelper()
        {
            // A fresh platform access is created from the platform info, and the helper receives
            // it along with the message wrapper, platform name and board index.
            var clibPlatformInfo = GetClibPlatformInfo();
            var clibPlatformAccess = clibAccessMgmt.CreatePlatformAccess(clibPlatformInfo);
            messageModuleHelper =
                new DS1401MessageModuleHelper(MessageWrapper, PoName, BoardIndexInternal, clibPlatformAccess);
        }

        protected override IPNGDownloadManager NewDownloadManager()
        {
            IPNGDownloadManager downloadMgr = null;
            var clibPlInfo = GetClibPlatformInfo();
            var clibPlatformAccess = clibAccessMgmt.CreatePlatformAccess(clibPlInfo);
            // A download manager is built only if both the platform access and the loader are
            // non-null; otherwise null is returned.
            if (null != clibPlatformAccess)
            {
                var loader = CreateLoaderWrapper();
                if (null != loader)
                {
                    // Load progress is routed to this platform's
                    // DownloadManager_DownloadProgressed handler, and the driver handle from
                    // clibAccessMgmt is passed along with the platform access.
                    downloadMgr = 
                        new DS1401DownloadManager(
                                                    loader,
                                                    this,
                                                    base.MessageWrapper,
                                                    new EventHandler<RtaLoadProgressEventArgs>(this.DownloadManager_DownloadProgressed),
                                                    clibPlatformAccess,
                                                    this.clibAccessMgmt.DriverHandle);
                }
            }
            return downloadMgr;
        }

        #region data member

        /// <summary>
        /// Created lazily by NewAutomationFacade and released in Dispose.
        /// </summary>
        private DS1401PlatformAutomation automationFacade;

        #endregion
    }
}
