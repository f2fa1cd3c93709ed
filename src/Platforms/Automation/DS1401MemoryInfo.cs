/*
 * Exposes DS1401 memory sizes to COM automation clients through the IPmMABXMemoryInfo interface.
 * Each explicit interface getter first asks its STA invoker whether the call has to be moved to
 * another thread. If so, it builds a delegate to itself and runs it through the invoker; that
 * second call takes the direct branch. The direct branch keeps an AutomationFlag set for the
 * length of the read and returns the class's own public property of the same name.
 */
using System;

using torneTec.PlatformManagement.Automation;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.Common.Automation;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;

namespace torneTec.PlatformManagement.Platforms.Automation
{
    /// <summary>
    ///   This class implements the interface IPmMABXMemoryInfo for DS1401 platform.
    /// </summary> 
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IPmMABXMemoryInfo))]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
    public class DS1401MemoryInfo : BaseMemoryInfo, IPmMABXMemoryInfo
    {
        /// <summary>
        /// The STAInvoker uesd
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Initializes a new instance of the DS1401MemoryInfo class.
        /// </summary> 
        public DS1401MemoryInfo(IPlatformObject platform)
          : base(platform)
        {
        }

        /// <summary>
        /// Same pattern as the other two getters: hand the call to the invoker when it must move,
        /// otherwise read the value directly under the automation flag.
        /// </summary>
        int IPmMABXMemoryInfo.GlobalRAMSize
        {
            get
            {
                // When this is true, the getter does not read anything here; the value comes back
                // from the invoker's call of the delegate below.
                if (m_STAInvoker.InvokeRequired)
                {
                    // An explicit interface getter is compiled under its fully qualified name, so
                    // this string has to match the interface's namespace and name exactly. If
                    // either is renamed, CreateDelegate throws ArgumentException at run time
                    // rather than at compile time.
                    STAInvoker.STACallWrapper<int> wrapper = (STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(
                        typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.PlatformManagement.Automation.IPmMABXMemoryInfo.get_GlobalRAMSize");
                    // The delegate points back to this same getter. When the invoker runs it,
                    // InvokeRequired is expected to be false, so the call reaches the else branch
                    // and does not loop.
                    return m_STAInvoker.Call(wrapper); 
                }
                else
                {
                    // The using block disposes the flag when the read ends, so it is released even
                    // if the property throws.
                    using (new AutomationFlag(true))
                    {
                        // This reads the class's public GlobalRAMSize, not this explicit interface
                        // member, so the getter does not call itself.
                        return this.GlobalRAMSize;
                    }
                }
            }
        }

        int IPmMABXMemoryInfo.LocalRAMSize
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<int> wrapper = (STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(
                        typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.PlatformManagement.Automation.IPmMABXMemoryInfo.get_LocalRAMSize");
                    return m_STAInvoker.Call(wrapper);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        // This resolves to the public LocalRAMSize declared below, not to the
                        // interface member.
                        return this.LocalRAMSize;
                    }
                }
            }
        }

        int IPmMABXMemoryInfo.FlashEPROMSize
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<int> wrapper = (STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(
                        typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.PlatformManagement.Automation.IPmMABXMemoryInfo.get_FlashEPROMSize");
                    return m_STAInvoker.Call(wrapper);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        // This resolves to the public FlashEPROMSize declared below.
                        return this.FlashEPROMSize;
                    }
                }
            }
        }

        /// <summary>
        ///   Gets the size of the flash EPROM.
        /// </summary>
        public int FlashEPROMSize
        {
            get
            {
                // The accessibility check runs before any value is produced, so a caller that
                // cannot reach the platform gets that exception first.
                this.ThrowIfNotAccessible();
                throw new NotImplementedException();
            }
        }

        /// <summary>
        ///   Gets the size of the local RAM.
        /// </summary>
        public int LocalRAMSize
        {
            get
            {
                this.ThrowIfNotAccessible();
                throw new NotImplementedException();
            }
        }
    }
}
