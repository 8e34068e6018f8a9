using System;

namespace FwUpdate
{
    /// <summary>
    /// Interface which is used for all drivers
    /// </summary>
    public interface ITransport
    {
        bool ConnectToUSBDevice(string Path);
      
        Boolean DisconnectFromUSBDevice();

        bool WriteData(ref byte[] dataPkt);

        /// <summary>
        /// Both implementations treat several device status codes as success.
        /// </summary>
        bool ReadData(out byte[] statusPacket);
    }
}
