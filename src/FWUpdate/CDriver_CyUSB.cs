/*
 * Implements the transport over a CyUSB bulk device. ConnectToUSBDevice builds the CyUSB device
 * list, takes the vendor and product IDs out of the path string, and stores the matching device in
 * a static field shared by all instances. WriteData and ReadData then move fixed 64-byte packets
 * over the bulk OUT and IN endpoints, and ReadData turns the reply's first two bytes into its
 * result. ConnectToUSBDevice must succeed before either transfer runs, because both use the device
 * it stores; DisconnectFromUSBDevice only drops the references.
 */
using System;
using CyUSB;
using System.Threading;

namespace FwUpdate
{

    public class CDriver_CyUSB:CTransport
    {
        /// <summary>
        /// Static, so every CDriver_CyUSB instance reads and writes through the same device.
        /// </summary>
        private static CyUSBDevice m_cyDevice;
        CyUSB.USBDeviceList _usbDevices;

        public override bool ConnectToUSBDevice(string Path)
        {
            try
            {
                _usbDevices = new CyUSB.USBDeviceList(CyConst.DEVICES_CYUSB);

                // The two characters after the last "vid"/"pid" are skipped as a separator, then
                // four hex digits are read; for a path containing "vid_1234&pid_abcd" this gives
                // 0x1234 and 0xABCD.
                int vidIndex = Path.LastIndexOf("vid");
                int pidIndex = Path.LastIndexOf("pid");
                string vidText = Path.Substring(vidIndex + 4, 4);
                string pidText = Path.Substring(pidIndex + 4, 4);

                // A parse failure or a short path throws into the catch below, so the method
                // returns false instead of raising.
                m_cyDevice = _usbDevices[Convert.ToInt32(vidText, 16), Convert.ToInt32(pidText, 16)] as CyUSBDevice;

                if (m_cyDevice == null)
                    return false;

                // A 6000 ms timeout is set on both bulk endpoints for every later XferData call.
                m_cyDevice.BulkOutEndPt.TimeOut = 6000;
                m_cyDevice.BulkInEndPt.TimeOut = 6000;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only clears the stored references and does nothing to the device; it returns false if
        /// either reference was already null.
        /// </summary>
        public override bool DisconnectFromUSBDevice()
        {
            if (m_cyDevice != null)
                m_cyDevice = null;
            else
                return false;
        
            if (_usbDevices != null)
                _usbDevices = null;
            else
                return false;

            return true;
        }

        /// <summary>
        /// Wrapper for USB write.
        /// </summary>
        /// <param name="dataPkt"></param>
        /// <returns> Description: This function calls the bulk OUT endpoint write function and returns the status. </returns>
        public override bool WriteData(ref byte[] dataPkt)
        {            
            // Every write sends a 64-byte transfer, whatever the length of dataPkt.
            int count = 64;
            bool returnstatus=true;  
               
            returnstatus &= m_cyDevice.BulkOutEndPt.XferData(ref dataPkt, ref count); 

            // Each write blocks the caller for an extra 20 ms after the transfer.
            System.Threading.Thread.Sleep(20);
            
            return returnstatus;

        }

        /// <summary>
        /// Wrapper for USB read.
        /// </summary>
        /// <param name="statusPacket"></param>
        /// <returns> Description: This function calls the bulk IN endpoint read function and returns the status. </returns>
        public override bool ReadData(out byte[] statusPacket)
        {
            int count = 64;
            statusPacket = new byte[count];
            bool returnstatus=true;
            
            // A new 64-byte buffer is used for each read, so callers never share the returned
            // array.
            returnstatus &= m_cyDevice.BulkInEndPt.XferData(ref statusPacket, ref count);
 
            // The normal success case requires both a good transfer and 0x20 in byte 1.
            returnstatus &= (statusPacket[1] == 0x20);
       
            // These reply patterns set the result to true even if XferData reported a failure
            // above.
            if (statusPacket[1] == 0x21)
                returnstatus = true;
            else if (statusPacket[0] == 0x01)     //BAD RECORDS 
                returnstatus = true;
            else if (statusPacket[0] == 0x02 && statusPacket[1] == 0x00)  //INVALID MAC
            {
                returnstatus = true;
            }         
            return returnstatus;
        }        
    }
}
