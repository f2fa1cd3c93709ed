/*
 * Provides DS1401 register information to COM automation clients through the IPmMABXRegisterInfo
 * interface. The type is fixed as PtDS1401. Each explicit interface accessor checks an STA
 * invoker. It either passes a delegate to itself to the invoker, or it acts directly while an
 * AutomationFlag is held. The setter follows the same route and passes the new value along as the
 * delegate's argument.
 */
using System;

using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects.RegisterInfo;
using torneTec.Common.Automation;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;

namespace torneTec.PlatformManagement.Platforms.Automation
{
    /// <summary>
    ///   This class provides register information for DS1401 platform.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IPmMABXRegisterInfo))]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DS1401RegisterInfo : RegisterInfoBase, IPmMABXRegisterInfo
    {
        /// <summary>
        /// Gets the platform type.
        /// </summary>
        public override PlatformType Type
        {
            // Constant result, so both this override and the interface's Type getter always report
            // PtDS1401.
            get { return PlatformType.PtDS1401; }
        }

        /// <summary>
        /// The STAInvoker used
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// NetClient register value
        /// </summary>
        string IPmMABXRegisterInfo.NetClient
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // The method name must match the compiled name of the explicit interface
                    // getter. A renamed namespace or interface makes CreateDelegate throw at run
                    // time.
                    STAInvoker.STACallWrapper<string> wrapper = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(
                        typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.PlatformManagement.Automation.IPmMABXRegisterInfo.get_NetClient");
                    return m_STAInvoker.Call(wrapper);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        return this.NetClient;
                    }
                }                
            }
            set
            {
                // On the marshalled path, the value is not assigned here; it is forwarded to the
                // invoker below.
                if (m_STAInvoker.InvokeRequired)
                {
                    // The void wrapper takes one string argument, so the setter can be called
                    // again on the invoker's thread with the same value.
                    STAInvoker.STACallWrapperVoid<string> wrapper = (STAInvoker.STACallWrapperVoid<string>)Delegate.CreateDelegate(
                        typeof(STAInvoker.STACallWrapperVoid<string>), this, "torneTec.PlatformManagement.Automation.IPmMABXRegisterInfo.set_NetClient");
                    // The invoker passes value to the delegate, which runs this setter again and
                    // is expected to reach the else branch.
                    m_STAInvoker.Call(wrapper, value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        // This assigns the class's public NetClient, not this explicit interface
                        // member, so no recursion happens.
                        this.NetClient = value;
                    }
                }
            }
        }

        /// <summary>
        ///   Gets the platform type.
        /// </summary>
        PlatformType IPmMABXRegisterInfo.Type
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<PlatformType> wrapper = (STAInvoker.STACallWrapper<PlatformType>)Delegate.CreateDelegate(
                        typeof(STAInvoker.STACallWrapper<PlatformType>), this, "torneTec.PlatformManagement.Automation.IPmMABXRegisterInfo.get_Type");
                    return m_STAInvoker.Call(wrapper);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        // This resolves to the override above, so the interface returns PtDS1401
                        // on either path.
                        return this.Type;
                    }
                }
            }
        }
    }
}
