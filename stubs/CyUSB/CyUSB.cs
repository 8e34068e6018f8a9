// STAND-IN for the CyUSB .NET library (Cypress), which no package registry serves.
// It holds only the members that FwUpdate.CDriver_CyUSB calls, and behind them one simulated
// bootloader device (VID 0x04B4, PID 0x1004). The device takes each OUT transfer and answers the
// next IN transfer with a 64-byte reply whose byte 1 is 0x20; an IN transfer with nothing written
// before it fails.
using System;

namespace CyUSB
{
    /// <summary>
    /// Device class masks for USBDeviceList.
    /// </summary>
    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 0x01;
    }

    /// <summary>
    /// The devices attached for the given class mask.
    /// </summary>
    public class USBDeviceList
    {
        #region GLOBAL VARIABLES

        /// <summary>
        /// The simulated bootloader device; null when the mask does not ask for CyUSB devices.
        /// </summary>
        private readonly CyUSBDevice m_Device;

        #endregion

        public USBDeviceList(byte DeviceMask)
        {
            if ((DeviceMask & CyConst.DEVICES_CYUSB) != 0)
                m_Device = new CyUSBDevice(0x04B4, 0x1004);
        }

        /// <summary>
        /// Returns the attached device with this VID and PID, or null.
        /// </summary>
        public USBDevice this[int VID, int PID]
        {
            get
            {
                if (m_Device != null && m_Device.VendorID == VID && m_Device.ProductID == PID)
                    return m_Device;
                return null;
            }
        }
    }

    /// <summary>
    /// An attached USB device.
    /// </summary>
    public class USBDevice
    {
        public ushort VendorID { get; private set; }

        public ushort ProductID { get; private set; }

        protected USBDevice(ushort vid, ushort pid)
        {
            VendorID = vid;
            ProductID = pid;
        }
    }

    /// <summary>
    /// A device bound to the CyUSB driver, with one bulk OUT and one bulk IN endpoint.
    /// </summary>
    public class CyUSBDevice : USBDevice
    {
        /// <summary>
        /// Set by an OUT transfer, cleared by the IN transfer that answers it.
        /// </summary>
        internal bool m_bReplyPending;

        public CyBulkEndPoint BulkOutEndPt { get; private set; }

        public CyBulkEndPoint BulkInEndPt { get; private set; }

        internal CyUSBDevice(ushort vid, ushort pid) : base(vid, pid)
        {
            BulkOutEndPt = new CyBulkEndPoint(this, false);
            BulkInEndPt = new CyBulkEndPoint(this, true);
        }
    }

    /// <summary>
    /// A bulk endpoint of the simulated device.
    /// </summary>
    public class CyBulkEndPoint
    {
        private readonly CyUSBDevice m_Device;
        private readonly bool m_bIn;

        /// <summary>
        /// Transfer time limit in milliseconds.
        /// </summary>
        public uint TimeOut { get; set; }

        internal CyBulkEndPoint(CyUSBDevice device, bool bIn)
        {
            m_Device = device;
            m_bIn = bIn;
        }

        /// <summary>
        /// Transfers len bytes of buf. An OUT transfer is taken by the device; an IN transfer
        /// returns the device's status reply, and fails with len 0 when nothing was written.
        /// </summary>
        public bool XferData(ref byte[] buf, ref int len)
        {
            if (!m_bIn)
            {
                m_Device.m_bReplyPending = true;
                return true;
            }
            if (!m_Device.m_bReplyPending)
            {
                len = 0;
                return false;
            }
            m_Device.m_bReplyPending = false;
            len = Math.Min(len, 64);
            Array.Clear(buf, 0, len);
            buf[1] = 0x20;
            return true;
        }
    }
}
