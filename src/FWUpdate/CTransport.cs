/*
 * Abstract base that binds the ITransport methods, which each driver overrides.
 */
using System;

namespace FwUpdate
{
    /// <summary>
    /// CDriver_CyUSB and CDriver_HID both derive from this class.
    /// </summary>
    public abstract class CTransport:ITransport
    { 
        public abstract bool ConnectToUSBDevice(string Path);
       
        public abstract Boolean DisconnectFromUSBDevice();

        public abstract bool WriteData(ref byte[] dataPkt);            

        public abstract bool ReadData(out byte[] statusPacket);        
    }
}
