/*
 * Declares the Windows interop used for HID access, with constants, structure layouts and imports
 * from kernel32, setupapi and hid.dll, plus a few static helpers. bOpenHidDevice lists present HID
 * interfaces, opens each one, keeps the first whose vendor and product IDs match and whose answer
 * to a feature report 6 probe passes, and leaves that handle in the static hidHandle. hidWrite and
 * hidRead then exchange 8-byte feature reports through that handle and the static report_out and
 * report_in buffers. generateMACAddr fills MAC_ADDR with six distinct bytes taken from rangeArray.
 * Its hidHandle is separate from the one in CDriver_HID.
 */
using System;
using System.Runtime.InteropServices;

namespace FwUpdate
{
    public class HID_API
    {
        #region GLOBAL CONSTANTS
              
        /// <summary>
        /// Typed uint because 0x80000000 is outside the int range; OR-ing it with GENERIC_WRITE
        /// therefore gives the uint that CreateFile's nAccess expects.
        /// </summary>
        internal const uint GENERIC_READ = 0X80000000;
        internal const int GENERIC_WRITE = 0X40000000;
        internal const int FILE_SHARE_READ = 0x00000001;
        internal const int FILE_SHARE_WRITE = 0x00000002;
        internal const int DIGCF_PRESENT = 0x00000002;
        internal const int DIGCF_DEVICEINTERFACE = 0x00000010;
        internal const int OPEN_EXISTING = 3;
        /// <summary>
        /// A failed CreateFile is detected by comparing the returned handle with new IntPtr(-1).
        /// </summary>
        internal const int INVALID_HANDLE_VALUE = -1;

        #endregion

        #region GLOBAL VARIABLES

        /// <summary>
        /// report_out is 8 bytes and report_in is 9, but hidWrite and hidRead both pass a length of
        /// 8, so report_in[8] is never filled.
        /// </summary>
        public static byte[] report_out = new byte[8];
        public static byte[] report_in = new byte[9];

        /// <summary>
        /// 50 entries; generateMACAddr indexes it with values 0 to 49.
        /// </summary>
        private static byte[] rangeArray = { 41, 42, 43, 44, 45, 57, 58, 59, 60, 61, 73, 74, 75, 76, 77, 89, 90, 91, 92, 93, 105, 106, 107, 108, 109, 
                                146, 147, 148, 149, 150, 162, 163, 164, 165, 166, 178, 179, 180, 181, 182, 194, 195, 196, 197, 198, 210, 211, 212, 213, 214 };

        /// <summary>
        /// Set by bOpenHidDevice and used by hidWrite and hidRead; after a failed search it may
        /// still hold a closed handle.
        /// </summary>
        internal static IntPtr hidHandle;
        public static byte[] MAC_ADDR = new byte[6];

        #endregion

        #region STRUCTURES

        /// <summary>
        /// Sequential layout with Pack = 1. As a class it is passed to native code by reference,
        /// and cbSize must be set to Marshal.SizeOf before enumeration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal class SP_DEVICE_INTERFACE_DATA
        {
            public Int32 cbSize; 
            public System.Guid InterfaceClassGuid;
            public UInt32 Flags;
            public IntPtr Reserved; 
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal class SP_DEVINFO_DATA
        {
            public Int32 cbSize; 
            public System.Guid ClassGuid;
            public UInt32 DevInst;
            public IntPtr Reserved;
        }
     
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal class _SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            private int cbSize;
            private string DevicePath;
        }  

        /// <summary>
        /// Field order matches the Win32 COMMTIMEOUTS layout, which is required because it is
        /// passed by reference to SetCommTimeouts; values are milliseconds.
        /// </summary>
        internal struct COMMTIMEOUTS
        {
            internal UInt32 ReadIntervalTimeout;
            internal UInt32 ReadTotalTimeoutMultiplier;
            internal UInt32 ReadTotalTimeoutConstant;
            internal UInt32 WriteTotalTimeoutMultiplier;
            internal UInt32 WriteTotalTimeoutConstant;
        }

        /// <summary>
        /// size must be set to the structure size before HidD_GetAttributes is called, as
        /// bOpenHidDevice does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HIDD_ATTRIBUTES
        {
            public UInt32 size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        } 
          
        /// <summary>
        /// Reserved is marshaled as 17 inline UInt16 values so the count fields after it land at
        /// their native offsets.
        /// </summary>
        public struct HIDP_CAPS
        {
            public UInt16 Usage;
            public UInt16 UsagePage;
            public UInt16 InputReportByteLength;
            public UInt16 OutputReportByteLength;
            public UInt16 FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public UInt16[] Reserved;
            public UInt16 NumberLinkCollectionNodes;
            public UInt16 NumberInputButtonCaps;
            public UInt16 NumberInputValueCaps;
            public UInt16 NumberInputDataIndices;
            public UInt16 NumberOutputButtonCaps;
            public UInt16 NumberOutputValueCaps;
            public UInt16 NumberOutputDataIndices;
            public UInt16 NumberFeatureButtonCaps;
            public UInt16 NumberFeatureValueCaps;
            public UInt16 NumberFeatureDataIndices;
        }

        /// <summary>
        /// Same field order as the Win32 OVERLAPPED, where Offset and OffsetHigh share space with a
        /// pointer; hEvent is the only field the drivers set.
        /// </summary>
        internal struct OVERLAPPED
        {
            internal IntPtr Internal;
            internal IntPtr InternalHigh;
            internal Int32 Offset;
            internal Int32 OffsetHigh;
            internal IntPtr hEvent;
        }

        #endregion
       
        #region FUNCTIONS IMPORTED FROM KERNEL32.DLL

        #region Get last error
        [DllImport("kernel32.dll")]
        internal static extern Int16 GetLastError();
        #endregion

        #region Create Event
        /// <summary>
        /// With a null security pointer the event gets default security; bManualReset and
        /// bInitialState choose reset mode and starting signal state.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr CreateEvent
        (IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);
        #endregion

        #region Close Handle
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);
        #endregion

        #region Create File
        /// <summary>
        /// Security and template are passed as plain uint zeros, meaning none.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr CreateFile(string strName, uint nAccess, uint nShareMode,
            uint lpSecurity, uint nCreationFlags, uint nAttributes, uint lpTemplate);
        #endregion

        #region Write File
        /// <summary>
        /// The handles here are opened with 0 attributes, without FILE_FLAG_OVERLAPPED, so
        /// WriteFile returns only when the transfer is done even though an OVERLAPPED is passed.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool WriteFile
            (IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
            ref uint lpNumberOfBytesWritten, [In] ref OVERLAPPED lpOverlapped);
        #endregion

        #region Read File
        /// <summary>
        /// lpBuffer is filled in place, which is how CDriver_HID's static input buffer receives
        /// each report.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ReadFile
        (IntPtr hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToRead,
            out uint lpNumberOfBytesRead, [In] ref OVERLAPPED lpOverlapped);

        #endregion

        #region Set Comm Time Out
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetCommTimeouts(IntPtr hFile, [In] ref COMMTIMEOUTS lpCommTimeouts);
        #endregion

        #endregion

        #region FUNCTIONS IMPORTED FROM SETUPAPI.DLL

        #region Setup Di Get Class Devs
        /// <summary>
        /// Returns a device information set that must be released with SetupDiDestroyDeviceInfoList
        /// on every exit path of bOpenHidDevice.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr SetupDiGetClassDevs(ref System.Guid ClassGuid, IntPtr Enumerator, IntPtr hwndParent, Int32 Flags);
        #endregion

        #region
        /// <summary>
        /// DeviceInfoData is passed as 0, meaning no device filter; the call returns false once
        /// MemberIndex is past the last interface.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces
        ([In] IntPtr DeviceInfoSet, [In] UInt32 DeviceInfoData, [In] ref System.Guid InterfaceClassGuid, [In] UInt32 MemberIndex,
            [Out] SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);
        #endregion

        #region
        /// <summary>
        /// Called twice per interface: first with a null buffer to learn RequiredSize, then with a
        /// buffer of that size.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail
        ([In] IntPtr DeviceInfoSet, [In] SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, [Out] byte[] DeviceInterfaceDetailData,
        [In] Int32 DeviceInterfaceDetailDataSize, [In, Out] ref Int32 RequiredSize, [Out] SP_DEVINFO_DATA DeviceInfoData);
        #endregion

        #region
        [DllImport("setupapi.dll")]
        internal static extern bool SetupDiDestroyDeviceInfoList([In] IntPtr DeviceInfoSet);

        #endregion

        #endregion

        #region FUNCTIONS IMPORTED FROM HID.DLL

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(ref Guid HidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPreparsedData(IntPtr HidDeviceObject, ref IntPtr PreparsedData);
                
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FlushQueue(IntPtr HidDeviceObject);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetAttributes([In] IntPtr h, [In, Out] ref HIDD_ATTRIBUTES attr);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetFeature([In] IntPtr h, [In, Out] byte[] lpFeatureData, [In] Int32 bufLen);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_SetFeature([In] IntPtr h, [In] byte[] lpFeatureData, [In] Int32 bufLen);

        #endregion
        
        #region METHOD DEFINITION

        internal static bool hidWrite()
        {
            // Sends report_out as an 8-byte feature report; report_out[0] is the report ID.
            return HidD_SetFeature(hidHandle, report_out, 8);
        }

        internal static bool hidRead()
        {
            // Receives an 8-byte feature report into report_in; report_in[0] must already hold the
            // report ID being requested.
            return HidD_GetFeature(hidHandle, report_in, 8);
        }

        /// <summary>
        /// Returns true with hidHandle left open on the matching device, or false once the
        /// interface list runs out.
        /// </summary>
        internal static bool bOpenHidDevice(UInt16 vid, UInt16 pid)
        {
            #region LOCAL VARIABLE DEFINITION
            Guid HidGuid = System.Guid.Empty;
            IntPtr hDevInfo;            
            SP_DEVICE_INTERFACE_DATA DevInterfaceData = new SP_DEVICE_INTERFACE_DATA();
            bool bRes;
            uint i;
            int requiredlen = 0;
            int retlen = 0;
            bool bRetVal = false;
            HIDD_ATTRIBUTES HidAttr= new HIDD_ATTRIBUTES();
            #endregion

            HidD_GetHidGuid(ref HidGuid);
            hDevInfo = SetupDiGetClassDevs(ref HidGuid, System.IntPtr.Zero, System.IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);

            #region FIND REQUIRED HID DEVICE USING SET-UP API
            i = 0;
                       
            DevInterfaceData.cbSize = Marshal.SizeOf(DevInterfaceData);
               
            // Each pass handles interface number i; the loop is left through a return, either when
            // enumeration finds no interface at i or when a device passes the probe.
            do
            {
                bRes = SetupDiEnumDeviceInterfaces(hDevInfo, 0, ref HidGuid, i, DevInterfaceData);
                if (bRes == false)
                {
                    SetupDiDestroyDeviceInfoList(hDevInfo);                        
                    return false;
                }
             
                // With a null buffer this call only reports the needed size in requiredlen; its
                // false return is ignored.
                bRetVal = SetupDiGetDeviceInterfaceDetail(hDevInfo, DevInterfaceData, null, 0, ref requiredlen, null);
             
                byte[] databuffer = new byte[requiredlen];
                // The first byte is the detail structure's cbSize, which must be 5 in a 32-bit
                // process and 8 in a 64-bit one, chosen here by IntPtr.Size.
                databuffer[0] = 5;
                if (IntPtr.Size == 8)
                    databuffer[0] = 8;              

                bRetVal = SetupDiGetDeviceInterfaceDetail(hDevInfo, DevInterfaceData, databuffer, requiredlen, ref retlen, null);
                
                // The device path starts after the 4-byte cbSize and is read one byte per char;
                // the array is one longer than the copied bytes so a '\0' follows the last one.
                // With retlen 10, databuffer[4..9] goes to dbvalues[0..5] and dbvalues[6] is '\0'.
                char[] dbvalues = new char[retlen - 3];

                for (int index = 0; index < (retlen - 4); index++)
                { 
                    dbvalues[index] = ((char)databuffer[index + 4]);
                    dbvalues[index + 1] = '\0';
                }

                string devpath = new string(dbvalues);
                // Every enumerated HID interface is opened in turn, so devices that cannot be
                // opened are skipped without stopping the search.
                hidHandle = CreateFile(devpath, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE,
                0, OPEN_EXISTING, 0, 0);
         
                int error = GetLastError();                
              
                #endregion
                if (hidHandle != new IntPtr(INVALID_HANDLE_VALUE))
                {
                    #region GET VENDOR-ID AND PRODUCT ID

                    // size must be set before the call, and VendorID and ProductID are read from
                    // the filled structure.
                    HidAttr.size = (uint)Marshal.SizeOf(HidAttr);
                    HidD_GetAttributes(hidHandle, ref HidAttr);
                    
                    #endregion

                    #region CHECK FOR REQUIRED VENDOR-ID AND PRODUCT ID

                    if (HidAttr.VendorID == vid && HidAttr.ProductID == pid)
                    {
                        // The probe sends feature report 6 with byte 1 set to 1 and all other
                        // bytes zero, waits 100 ms, then reads report 6 back.
                        report_out[0] = 0x06;
                        report_in[0] = 0x06;                           
                        for (byte i1 = 1; i1 < 8; i1++)
                        {
                            report_out[i1] = 0x00;
                            report_in[i1] = 0x00;
                        }
                        report_out[1] = 0x01;          
                        hidWrite();
                        System.Threading.Thread.Sleep(100);
                        hidRead();
                        // The device is accepted only if the reply keeps report ID 6 and byte 2 is
                        // nonzero; hidHandle then stays open for later calls.
                        if (report_in[0] == 6 && report_in[2] != 0)
                        {
                            SetupDiDestroyDeviceInfoList(hDevInfo);
                            return true;
                        }
                    }
                    #endregion

                    #region
                    // A non-matching device or a failed probe has its handle closed before the
                    // next interface is tried.
                    CloseHandle(hidHandle);
                    #endregion
                }             
                #region
                i++;                
                #endregion
            }
            while (bRes == true);
            #region
            SetupDiDestroyDeviceInfoList(hDevInfo);
            #endregion
            return false;            
        }
       
        /// <summary>
        /// Fills the six bytes of MAC_ADDR with distinct entries of rangeArray, using a new Random
        /// on each call.
        /// </summary>
        internal static void generateMACAddr()
        {
            byte index;
            byte i;	
            byte j;
            Random rand = new Random();
            for (i = 0; i < 6; i++)
            {
                index = (byte)(rand.Next(0, 50));
                // 0x32 is 50, the table length; the loop reduces the index until it fits
                // rangeArray.
                while (index >= 0x32)
                    index -= 0x32;
                MAC_ADDR[i] = rangeArray[index];
                if (i > 0)
                    for (j = 0; j < i; j++)
                        if (MAC_ADDR[i] == MAC_ADDR[j])
                        {
                            // On a repeat, i is decremented so the for loop's increment brings it
                            // back and the same slot is drawn again; for example, if MAC_ADDR[3]
                            // equals MAC_ADDR[1], i goes 3 to 2 to 3 and byte 3 is redrawn.
                            i--;
                            break;
                        }
            }
        }



        #endregion
    }   
}
