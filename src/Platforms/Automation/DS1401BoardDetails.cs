using torneTec.PlatformManagement.Automation;
using torneTec.Common.Automation;
using torneTec.InterfaceDefinitions.PlatformManagement;
using System;
using System.Runtime.InteropServices;

namespace torneTec.PlatformManagement.Platforms.Automation
{
    /// <summary>
    /// The class <i>DS1401BoardDetails</i> is a helper class of <see cref="DS1401PlatformAutomation"/>
    /// providing the board details of a DS1401 platform to the automation interface.
    /// </summary>
    /// <seealso cref="torneTec.PlatformManagement.Automation.IPmMABXBoardDetails">IPmMABXBoardDetails</seealso>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IPmMABXBoardDetails))]
    [ComVisible(true)]
    public class DS1401BoardDetails : BaseBoardDetails, IPmMABXBoardDetails
    {
        /// <summary>
        /// Initializes a new instance of the class <b>DS1401BoardDetails</b>.&lt;para/&gt;
        /// </summary>
        public DS1401BoardDetails(IPlatformObject platform)
            : base(platform)
        {
        }

        #region IPmMABXBoardDetails Members

        /// <summary>
        /// Indicates the battery voltage of the board.&lt;para/&gt;
        /// </summary>
        public double BatteryVoltage
        {
            // Each getter first calls ThrowIfNotAccessible, so an inaccessible board raises that
            // error before any value is read.
            get
            {
                ThrowIfNotAccessible();
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Indicates the temperature on the board measured in degree Celsius.&lt;para/&gt;
        /// </summary>
        public double BoardTemperature
        {
            get
            {
                ThrowIfNotAccessible();
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Indicates the temperature on the board measured at the processor module in degree Celsius.&lt;para/&gt;
        /// </summary>
        public double ProcessorTemperature
        {
            get
            {
                ThrowIfNotAccessible();
                throw new NotImplementedException();
            }
        }



        #region internal implementation i.e. called by STAInvoker
        /// <summary>
        /// The explicit interface members are the automation entry points. A call from a foreign
        /// thread is marshalled through the STAInvoker. That call re-enters this same member on the
        /// STA thread, where InvokeRequired is false, and then reaches the public member.
        /// </summary>
        double IPmMABXBoardDetails.BoardTemperature
        {
            get
            {
                // When InvokeRequired is true, the lambda must call the interface member and not
                // the public property. Calling the public property would skip both the
                // AutomationFlag scope and the thread check.
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<double> invoker = () => (this as IPmMABXBoardDetails).BoardTemperature;
                    // Call blocks the caller until the STA thread has produced the value, so
                    // automation clients see a synchronous getter.
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    // The AutomationFlag stays set only for the duration of the inner read. The
                    // using block resets it even when the public property throws.
                    using (new AutomationFlag(true)) return BoardTemperature;
                }
            }
        }

        double IPmMABXBoardDetails.BatteryVoltage
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<double> invoker = () => (this as IPmMABXBoardDetails).BatteryVoltage;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return BatteryVoltage;
                }
            }
        }

        double IPmMABXBoardDetails.ProcessorTemperature
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<double> invoker = () => (this as IPmMABXBoardDetails).ProcessorTemperature;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return ProcessorTemperature;
                }
            }
        }

        /// <summary>
        /// PortAddress, ProcessorType, ProcessorState, ProcessorFrequency, SerialNumber,
        /// BoardVersion and BusFrequency have no public override here. The unqualified names in
        /// these members therefore resolve to members inherited from BaseBoardDetails.
        /// </summary>
        int IPmMABXBoardDetails.PortAddress
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<int> invoker = () => (this as IPmMABXBoardDetails).PortAddress;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return PortAddress;
                }
            }
        }

        string IPmMABXBoardDetails.ProcessorType
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<string> invoker = () => (this as IPmMABXBoardDetails).ProcessorType;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return ProcessorType;
                }
            }
        }

        ProcessorState IPmMABXBoardDetails.ProcessorState
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<ProcessorState> invoker = () => (this as IPmMABXBoardDetails).ProcessorState;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return ProcessorState;
                }
            }
        }

        double IPmMABXBoardDetails.ProcessorFrequency
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<double> invoker = () => (this as IPmMABXBoardDetails).ProcessorFrequency;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return ProcessorFrequency;
                }
            }
        }

        int IPmMABXBoardDetails.SerialNumber
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<int> invoker = () => (this as IPmMABXBoardDetails).SerialNumber;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return SerialNumber;
                }
            }
        }

        string IPmMABXBoardDetails.BoardVersion
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<string> invoker = () => (this as IPmMABXBoardDetails).BoardVersion;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return BoardVersion;
                }
            }
        }

        double IPmMABXBoardDetails.BusFrequency
        {
            get
            {
                if (m_STAInvoker.InvokeRequired) // std case: called by STAInvoker
                {
                    STAInvoker.STACallWrapper<double> invoker = () => (this as IPmMABXBoardDetails).BusFrequency;
                    return m_STAInvoker.Call(invoker); // retry/wait loop
                }
                else
                {
                    using (new AutomationFlag(true)) return BusFrequency;
                }
            }
        }
        #endregion
        #endregion

        #region data member

        /// <summary>
        /// There is one invoker per details object, and every explicit interface member marshals
        /// through it.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        #endregion
    }


}
