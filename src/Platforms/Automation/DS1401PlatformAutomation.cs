using torneTec.PlatformManagement.Automation;
using torneTec.InterfaceDefinitions.PlatformManagement;
using System;
using System.Runtime.InteropServices;

namespace torneTec.PlatformManagement.Platforms.Automation
{
    /// <summary>
    /// The class <i>DS1401PlatformAutomation</i> is the automation facade of a <see cref="DS1401Platform"/>.
    /// It hands out the board details, the memory info and the register info of the platform to the
    /// automation interface.
    /// </summary>
    /// <seealso cref="DS1401BoardDetails">DS1401BoardDetails</seealso>
    /// <seealso cref="DS1401MemoryInfo">DS1401MemoryInfo</seealso>
    /// <seealso cref="DS1401RegisterInfo">DS1401RegisterInfo</seealso>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class DS1401PlatformAutomation : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the class <b>DS1401PlatformAutomation</b>.&lt;para/&gt;
        /// </summary>
        public DS1401PlatformAutomation(IPlatformObject platform)
        {
            m_BoardDetails = new DS1401BoardDetails(platform);
            m_MemoryInfo = new DS1401MemoryInfo(platform);
            m_RegisterInfo = new DS1401RegisterInfo();
        }

        #region automation interface

        /// <summary>
        /// Gets the board details of the platform, null once the facade is disposed.&lt;para/&gt;
        /// </summary>
        public IPmMABXBoardDetails BoardDetails
        {
            get { return m_BoardDetails; }
        }

        /// <summary>
        /// Gets the memory info of the platform, null once the facade is disposed.&lt;para/&gt;
        /// </summary>
        public IPmMABXMemoryInfo MemoryInfo
        {
            get { return m_MemoryInfo; }
        }

        /// <summary>
        /// Gets the register info of the platform, null once the facade is disposed.&lt;para/&gt;
        /// </summary>
        public IPmMABXRegisterInfo RegisterInfo
        {
            get { return m_RegisterInfo; }
        }

        #endregion

        #region dispose pattern

        /// <summary>
        /// Releases the helpers, so that a disposed facade hands out nothing.
        /// </summary>
        public void Dispose()
        {
            m_BoardDetails = null;
            m_MemoryInfo = null;
            m_RegisterInfo = null;
        }

        #endregion

        #region data member

        private DS1401BoardDetails m_BoardDetails;
        private DS1401MemoryInfo m_MemoryInfo;
        private DS1401RegisterInfo m_RegisterInfo;

        #endregion
    }
}
