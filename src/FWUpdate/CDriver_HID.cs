/*
 * Implements the transport over a Windows HID handle. ConnectToUSBDevice opens the device path,
 * reads the HID capabilities to size the input and output report buffers, and flushes pending
 * input. WriteData prefixes each packet with report ID 0 and writes one output report; ReadData
 * reads one input report and accepts it only if its leading bytes match one of four status
 * patterns. The handle and both report buffers are static, so all instances share one open device,
 * and ConnectToUSBDevice must succeed before any read or write.
 */
using System;


namespace FwUpdate
{
    /// <summary>
    /// Hid Driver
    /// </summary>  
    public class CDriver_HID:CTransport
    {
        #region GLOBAL VARIABLES
        
        /// <summary>
        /// Static and shared by all instances; it is set by ConnectToUSBDevice and closed by
        /// DisconnectFromUSBDevice.
        /// </summary>
        static IntPtr hidHandle;
      
        /// <summary>
        /// Holds the report lengths that size the buffers and every read and write.
        /// </summary>
        private HID_API.HIDP_CAPS hidCaps;
        private IntPtr preparsedDataPointer;
        /// <summary>
        /// Static buffers: ReadData hands out hidInputReport itself, so each read overwrites the
        /// data from the previous one.
        /// </summary>
        static byte[] hidInputReport;
        static byte[] hidOutputReport;
        private HID_API.COMMTIMEOUTS intervalTimeouts;        

        #endregion
       
        #region METHOD DEFINITION

        /// <summary>
        /// Default constructor
        /// </summary> 
        public CDriver_HID()
        {
            #region INITIALIZE
            preparsedDataPointer = default(IntPtr);            
            #endregion           
        }

        /// <summary>
        /// Open a connection to USB.
        /// </summary>       
        /// <returns> Description: This function connects to the USB of a system. </returns>
        public override bool ConnectToUSBDevice(string Path)
        {
            #region GET HID HANDLE
            // The handle is opened for both reading and writing with shared access, so other
            // handles to the same device can stay open.
            hidHandle = HID_API.CreateFile(Path, HID_API.GENERIC_READ | HID_API.GENERIC_WRITE, HID_API.FILE_SHARE_READ | HID_API.FILE_SHARE_WRITE, 0, HID_API.OPEN_EXISTING, 0, 0);
            
            // All three read timeouts are 5000 ms; the write timeouts stay zero.
            intervalTimeouts = default( HID_API.COMMTIMEOUTS);
            intervalTimeouts.ReadIntervalTimeout = 5000;
            intervalTimeouts.ReadTotalTimeoutConstant = 5000;
            intervalTimeouts.ReadTotalTimeoutMultiplier = 5000;

            // The timeouts are applied before the handle is checked below.
            HID_API.SetCommTimeouts(hidHandle, ref intervalTimeouts);

            #endregion

            #region CHECK HANDLE
            if (hidHandle != new IntPtr(HID_API.INVALID_HANDLE_VALUE))
            {
                #region
                // The preparsed data is needed only to read the capabilities, so it is freed right
                // after HidP_GetCaps.
                if (HID_API.HidD_GetPreparsedData(hidHandle, ref preparsedDataPointer))
                {
                    HID_API.HidP_GetCaps(preparsedDataPointer, ref hidCaps);
                    HID_API.HidD_FreePreparsedData(preparsedDataPointer);

                    #region
                    // Buffers are sized from the device's own report lengths, which include the
                    // report ID byte.
                    hidOutputReport = new byte[hidCaps.OutputReportByteLength];
                    hidInputReport = new byte[hidCaps.InputReportByteLength];                   

                    if ((hidInputReport == null) || (hidOutputReport == null))
                        return false;
                  
                    #endregion
                }
                else
                {
                    // The handle is closed here because the method returns false and no caller
                    // will get to disconnect it.
                    HID_API.CloseHandle(hidHandle);
                    return false;
                }
                   
                // Discards any input reports queued before this connection, so the first ReadData
                // sees a new reply.
                HID_API.HidD_FlushQueue(hidHandle);
                #endregion
            }
            else
                return false;
            #endregion

            return true;
        }

        /// <summary>
        /// Returns the CloseHandle result, so calling it twice or before a connect returns false.
        /// </summary>
        public override bool DisconnectFromUSBDevice()
        {          
            return HID_API.CloseHandle(hidHandle);
        }        

        /// <summary>
        /// Driver Write
        /// </summary>
        /// <param name="dataPkt">Packet to the written</param>
        /// <returns>Description: This function is for writing a packet to the driver.</returns>
        public override bool WriteData(ref byte[] dataPkt)
        {
            #region LOCAL VARIABLE DEFINITION
            uint bytesWritten = 0;
            #endregion

            #region WRITE BUFFER
            // Byte 0 is the report ID (0); packet bytes follow from index 1.
            hidOutputReport[0] = 0;
            #region
            // Copies OutputReportByteLength minus 1 bytes, so dataPkt must be at least that long;
            // with a 65-byte report, dataPkt[0..63] goes to report bytes 1..64.
            for (int index = 1; index < hidCaps.OutputReportByteLength; index++)
                hidOutputReport[index] = dataPkt[index-1];
            #endregion

            #region
            HID_API.OVERLAPPED HIDOverlapped = new HID_API.OVERLAPPED();
            // A manual-reset event, created already signaled, is attached to the write and closed
            // as soon as WriteFile returns.
            HIDOverlapped.hEvent = HID_API.CreateEvent(System.IntPtr.Zero, true, true, "");
            // The full report length is always written, whatever the length of dataPkt.
            bool bRet= HID_API.WriteFile(hidHandle, hidOutputReport, hidCaps.OutputReportByteLength, ref bytesWritten, ref HIDOverlapped);
            HID_API.CloseHandle(HIDOverlapped.hEvent);
            return bRet;   
            #endregion
            #endregion
        }

        /// <summary>
        /// Driver Read
        /// </summary>
        /// <param name="statusPacket">Packet to be read</param>
        /// <returns>Description: This function is for reading a packet from the driver.</returns>
        public override bool ReadData(out byte[] statusPacket)
        {
            #region LOCAL VARIABLE DEFINITION
            uint bytesRead = 0;
            #endregion

            #region READ BUFFER
            HID_API.OVERLAPPED HIDOverlapped=new HID_API.OVERLAPPED();            
            // Reads one full input report into the shared static buffer.
            bool overLappedResult = HID_API.ReadFile(hidHandle, hidInputReport, hidCaps.InputReportByteLength, out bytesRead, ref HIDOverlapped);
            HID_API.CloseHandle(HIDOverlapped.hEvent);
                 
                #region
                // The caller gets the shared buffer, not a copy.
                statusPacket = hidInputReport;

                // Accepts only replies with bytes 1 and 2 both 0x20 or both 0x21, or byte 0 equal
                // to 0 with byte 1 equal to 1 or 2; any other reply returns false even if the read
                // succeeded.
                if(!(statusPacket[1] == 0x20 && statusPacket[2] == 0x20))
                    if (!(statusPacket[1] == 0x21 && statusPacket[2] == 0x21))
                        if (!(statusPacket[0] == 0x00 && statusPacket[1] == 0x01))
                            if (!(statusPacket[0] == 0x00 && statusPacket[1] == 0x02))
                            return false;
                #endregion
                
                // For an accepted reply pattern the result is whatever ReadFile returned.
                return overLappedResult;           
            #endregion           

        }
        #endregion
    }
}
