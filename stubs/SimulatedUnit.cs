// Stand-in for the DS1401 unit and its CLib driver: a plain simulated unit behind the CLib
// interfaces, holding only the state that the platform's jobs read or change.
using System;
using System.Collections.Generic;
using System.Linq;

using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;

namespace torneTec.Clib
{
    /// <summary>A simulated DS1401 unit.</summary>
    public class DS1401Unit
    {
        public int BoardIndex;
        public bool Plugged = true;
        public ProcessorState ProcessorState = ProcessorState.Idle;
        /// <summary>File name of the application loaded to RAM, and of the one in flash.</summary>
        public string Application, FlashApplication;
        public List<string> IOBoards = new List<string>();
        public int PortAddress, SerialNumber, GlobalRAMSize;
        public string ProcessorType, BoardVersion;
        public double ProcessorFrequency, BusFrequency;
        public List<string> PendingErrors = new List<string>();
        public bool GoldenCodeBooted;
        /// <summary>When not 0, the next DSP reset fails with this error code.</summary>
        public int ResetErrorCode;
        public bool Locked;
        public int Resets;
    }

    /// <summary>The CLib driver, serving the units plugged into this machine.</summary>
    public class ClibDriver : IClibAccessManagement
    {
        private readonly List<DS1401Unit> m_Units;

        public ClibDriver(params DS1401Unit[] units)
        {
            m_Units = units.ToList();
        }

        public IntPtr DriverHandle { get { return new IntPtr(0x1401); } }

        public IClibPlatformInfo GetPlatformInfo(int boardIndex)
        {
            var unit = m_Units.FirstOrDefault(u => u.BoardIndex == boardIndex && u.Plugged);
            return unit == null ? null : new ClibPlatformInfo(unit);
        }

        public IClibAccess CreateClibAccess(string name)
        {
            return new ClibAccess();
        }

        public IClibPlatformAccess CreatePlatformAccess(IClibPlatformInfo platformInfo)
        {
            if (platformInfo == null)
            {
                return null;
            }
            var access = new ClibAccess();
            access.ConnectToPlatform(platformInfo);
            var platformAccess = new ClibPlatformAccess();
            platformAccess.ReplaceClibAccess(access);
            return platformAccess;
        }
    }

    public class ClibPlatformInfo : IClibPlatformInfo, IDisposable
    {
        public ClibPlatformInfo(DS1401Unit unit) { Unit = unit; }

        public DS1401Unit Unit { get; private set; }

        public void Dispose() { }
    }

    public class ClibAccess : IClibAccess, IDisposable
    {
        /// <summary>The unit this access is connected to, null before ConnectToPlatform.</summary>
        public DS1401Unit Unit { get; private set; }
        public bool Disposed { get; private set; }

        public void ConnectToPlatform(IClibPlatformInfo platformInfo)
        {
            Unit = ((ClibPlatformInfo)platformInfo).Unit;
        }

        public void LockBoard() { Unit.Locked = true; }

        public void UnlockBoard() { Unit.Locked = false; }

        public void ResetDSP()
        {
            if (Unit.ResetErrorCode != 0)
            {
                throw new ClibAccessException(Unit.ResetErrorCode);
            }
            Unit.Resets++;
            Unit.ProcessorState = ProcessorState.Idle;
        }

        public void Dispose() { Disposed = true; }
    }

    public class ClibPlatformAccess : IClibPlatformAccess
    {
        public IClibAccess ClibAccess { get; private set; }

        public void ReplaceClibAccess(IClibAccess access) { ClibAccess = access; }

        public void UnsetClibAccess() { ClibAccess = null; }

        public IEnumerable<IClibAccessMessage> IsGoldenCodeBooted()
        {
            var messages = new List<IClibAccessMessage>();
            if (((ClibAccess)ClibAccess).Unit.GoldenCodeBooted)
            {
                messages.Add(new ClibAccessMessage("The unit booted its golden code: its firmware must be updated."));
            }
            return messages;
        }
    }

    public class ClibAccessMessage : IClibAccessMessage
    {
        public ClibAccessMessage(string text) { Text = text; }

        public string Text { get; private set; }

        public override string ToString() { return Text; }
    }
}
