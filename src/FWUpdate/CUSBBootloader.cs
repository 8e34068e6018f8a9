namespace FwUpdate
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Provides the functionality to load DLD files.
    /// </summary>
    public abstract class CUSBBootloader : IBootloader
    {
        /// <summary>
        /// Defines the mechanism for sending programming status notifications.
        /// </summary>
        private UpdatingStatusHandler m_hStatus;

        /// <summary>
        /// Defines the mechanism for sending USB packet notifications.
        /// </summary>
        private UpdatingPacketsHandler m_hPackets;

        /// <summary>
        /// Performs primitive USB operations
        /// </summary>
        protected CTransport m_Transport;

        /// <summary>
        /// Enter the Bootloader.
        /// </summary>
        /// <param name="data">Data packet.</param>
        protected abstract int EnterBootloader(Byte[] data);

        /// <summary>
        /// Exit the Bootloader.
        /// </summary>
        /// <param name="data">Data packet.</param>
        protected abstract int ExitBootloader(Byte[] data);

        /// <summary>
        /// Update the firmware on the specified device.
        /// </summary>
        /// <param name="filePath">
        /// Firmware file.
        /// </param>
        /// <param name="devicePath">
        /// Device's path.
        /// </param>
        /// <returns>
        /// Operation status.
        /// </returns>
        public int UpdateFirmware(string filePath, string devicePath)
        {
            int result = 0;
            List<Byte[]> dataList;

            // parse the DLD file
            if (ParseDldFile(filePath, out dataList) == false)
            {
                // A parse failure returns before the device is touched, so nothing has been sent.
                return -1;
            }
            NotifyStepCompleted(Steps.PARSEDDLD, new object[] { dataList.Count });

            // connect to the device
            if (ConnectToUSBDevice(devicePath) == false)
            {
                System.Console.WriteLine("USB Connect failed");
                return -2;
            }
            NotifyStepCompleted(Steps.CONNECTTOUSB, new object[] { devicePath });

            // enter bootloader
            result = EnterBootloader(dataList[0]);
            if (CUSBBootloader.SUCCEEDED(result) == false)
            {
                System.Console.WriteLine("Enter bootlaoder failed");
                DisconnectFromUSBDevice();
                return -3;
            }
            NotifyStepCompleted(Steps.ENTERBOOTLOADER, new object[] { result });

            // Send all the packets from the 2nd up to the last one
            // exclusively.
            for (int index = 1; index < (dataList.Count - 1); ++index)
            {
                // program the next packet
                result = Program(dataList[index]);
                if (CUSBBootloader.SUCCEEDED(result) == false)
                {
                    System.Console.WriteLine("Program failed");
                    DisconnectFromUSBDevice();
                    return -4;
                }
                NotifyStepCompleted(Steps.PROGRAM, new object[] { index, dataList.Count - 2 });
            }

            // exit the bootalder
            result = ExitBootloader(dataList[dataList.Count - 1]);
            if (CUSBBootloader.SUCCEEDED(result) == false)
            {
                System.Console.WriteLine("Exit bootlaoder failed");
                DisconnectFromUSBDevice();
                return -5;

            }
            NotifyStepCompleted(Steps.EXITBOOTLOADER, new object[] { result });

            // disconnect from the device
            if (DisconnectFromUSBDevice() == false)
            {
                System.Console.WriteLine("USB disconnect failed");
                return -6;
            }
            NotifyStepCompleted(Steps.DISCONNECTFROMUSB, new object[] { devicePath });

            // Each failing step has its own negative code, -1 to -6. On success this is
            // ExitBootloader's non-negative result, which is 1 for both transports shown.
            return result;
        }


        /// <summary>
        /// Notifies of the Loading Firmware file status changes.
        /// </summary>
        public event UpdatingStatusHandler OnStatusChange
        {
            // This is a lock-free add. CompareExchange stores the combined delegate only if
            // m_hStatus still holds the value read; otherwise it retries with the newer value.
            // Without this, a concurrent add or remove could be lost.
            add { UpdatingStatusHandler hStatusTmp = m_hStatus; UpdatingStatusHandler hStatus; do { hStatus = hStatusTmp; UpdatingStatusHandler hNewStatus = (UpdatingStatusHandler)Delegate.Combine(hStatus, value); hStatusTmp = System.Threading.Interlocked.CompareExchange(ref m_hStatus, hNewStatus, hStatus); } while (hStatusTmp != hStatus); }
            remove { UpdatingStatusHandler hStatusTmp = m_hStatus; UpdatingStatusHandler hStatus; do { hStatus = hStatusTmp; UpdatingStatusHandler hNewStatus = (UpdatingStatusHandler)Delegate.Remove(hStatus, value); hStatusTmp = System.Threading.Interlocked.CompareExchange(ref m_hStatus, hNewStatus, hStatus); } while (hStatusTmp != hStatus); }
        }

        /// <summary>
        /// Notifies the USB packets. 
        /// </summary>
        public event UpdatingPacketsHandler OnSendPacket
        {
            // Same lock-free retry as OnStatusChange, applied to m_hPackets.
            add { UpdatingPacketsHandler hPacketsTmp = m_hPackets; UpdatingPacketsHandler hPackets; do { hPackets = hPacketsTmp; UpdatingPacketsHandler hNewPackets = (UpdatingPacketsHandler)Delegate.Combine(hPackets, value); hPacketsTmp = System.Threading.Interlocked.CompareExchange(ref m_hPackets, hNewPackets, hPackets); } while (hPacketsTmp != hPackets); }
            remove { UpdatingPacketsHandler hPacketsTmp = m_hPackets; UpdatingPacketsHandler hPackets; do { hPackets = hPacketsTmp; UpdatingPacketsHandler hNewPackets = (UpdatingPacketsHandler)Delegate.Remove(hPackets, value); hPacketsTmp = System.Threading.Interlocked.CompareExchange(ref m_hPackets, hNewPackets, hPackets); } while (hPacketsTmp != hPackets); }
        }

        /// <summary>
        /// Generate the low and high USB packets.
        /// </summary>
        /// <param name="data">DLD packete.</param>
        /// <param name="packetLow">Output low USB packete</param>
        /// <param name="packetHigh">Output high USB packete</param>
        protected void GetUSBPackets(
            Byte[] data,
            out Byte[] packetLow,
            out Byte[] packetHigh)
        {
            // Packet layout: bytes 0-11 are the line header, and byte 12 is 0 for the low half and
            // 1 for the high half. Bytes 13-44 carry 32 data bytes: line bytes 12-43 go to the low
            // packet and 44-75 to the high packet. Byte 45 is the checksum, and bytes 46-63 stay
            // zero.
            packetLow = new Byte[64];
            packetHigh = new Byte[64];

            int index = 0;
            for (; index < 12; index++)
            {
                packetLow[index] = data[index];
                packetHigh[index] = data[index];
            }
            packetLow[12] = 0;
            packetHigh[12] = 1;
            int j = 0;

            for (index = 12; index < 44; index++)
            {
                packetLow[index + 1] = data[index];
                packetHigh[index + 1] = data[44 + j];
                j++;
            }
            // CheckSum reads bytes 0-45. Byte 45 is still zero here, so the sum covers bytes 0-44
            // only. Setting byte 45 first would change the result.
            packetLow[45] = CheckSum(packetLow);
            packetHigh[45] = CheckSum(packetHigh);
        }


        /// <summary>
        ///  Parse DLD file.
        /// </summary>
        /// <param name="fileName">DLD file name</param>
        /// <returns>DLD file lines</returns>
        protected bool ParseDldFile(string fileName, out List<byte[]> dataList)
        {
            // Each line becomes a 78-byte array of hex-digit pairs. For example, "0A1B" gives
            // {0x0A, 0x1B}, then zeros. A short or empty line is zero-padded. A trailing odd digit
            // is ignored. A non-hex pair makes Convert.ToInt32 throw FormatException.
            ArrayList lines = new ArrayList();
            dataList = new List<byte[]>();
            string s;

            // open the file
            StreamReader strm = new StreamReader(fileName);
            if (strm == null)
                return false;
            while ((s = strm.ReadLine()) != null)
                lines.Add(s);
            strm.Close();

            Byte[] array;
            string s2;

            foreach (string str in lines)
            {
                array = new byte[78];
                for (int i = 0; i < (str.Length / 2); i++)
                {
                    s2 = str.Substring(i * 2, 2);
                    array[i] = (byte)Convert.ToInt32(s2, 16);
                }
                dataList.Add(array);
            }
            return true;
        }

        /// <summary>
        /// Connect to the given device described by Path.
        /// </summary>
        /// <param name="Path">The path to the device.</param>
        /// <returns>
        /// Indicates if the devcie has been  successfully inititialized.
        /// </returns>
        protected bool ConnectToUSBDevice(string Path)
        {
            // connect to the USB device
            return m_Transport.ConnectToUSBDevice(Path);
        }

        /// <summary>
        /// Disconnect USB device.
        /// </summary>
        /// <returns>Operation result</returns>
        protected bool DisconnectFromUSBDevice()
        {
            // disconnect from the USB device
            return m_Transport.DisconnectFromUSBDevice();
        }



        /// <summary>
        ///  Program the device device.
        /// </summary>
        /// <param name="data">DLD packet</param>
        /// <returns>operation result</returns>
        protected int Program(Byte[] data)
        {
            Byte[] inData;
            Byte[] packetLow;
            Byte[] packetHigh;

            GetUSBPackets(data, out packetLow, out packetHigh);

            // The low half is always sent before the high half. Each write is followed by a 50 ms
            // wait, then a read of the device's reply. Any failed write or read returns -1, so the
            // high half is never sent after a failed low half.
            bool isok = m_Transport.WriteData(ref packetLow);
            if (isok)
            {
                // OUT is reported only after a successful write, and IN only after a successful
                // read.
                NotifyPackets(Packets.OUT, packetLow);
                Thread.Sleep(50);
                isok = m_Transport.ReadData(out inData);
                if (isok == false)
                    return -1;
                NotifyPackets(Packets.IN, inData);
            }
            else
                return -1;

            isok = m_Transport.WriteData(ref packetHigh);
            if (isok)
            {
                NotifyPackets(Packets.OUT, packetHigh);
                Thread.Sleep(50);
                isok = m_Transport.ReadData(out inData);
                if (isok == false)
                    return -1;
                NotifyPackets(Packets.IN, inData);
            }
            else
                return -1;

            return 0;
        }


        /// <summary>
        /// Calculate the checksum.
        /// </summary>
        /// <param name="data">DLD packet</param>
        /// <returns>Check sum value</returns>
        private byte CheckSum(Byte[] data)
        {
            int sum = 0;

            // The sum is at most 46 * 255 = 11730, so the int cannot overflow.
            for (Byte i = 0; i < 46; i++)
                sum += data[i];

            // This keeps the low byte of the sum. For example, a sum of 300 gives 44.
            return (Byte)(sum % 256);
        }


        /// <summary>
        /// Notifies Firmware Loading Step is completed.
        /// </summary>
        /// <param name="STEP">The update step.</param>
        /// <param name="values">Step completion parameters.</param>
        private void NotifyStepCompleted(Steps STEP, Object[] values)
        {
            // With no subscribers this does nothing.
            if (m_hStatus != null)
                m_hStatus(STEP, values);
        }
        /// <summary>
        /// Notifies senidng an USB packet.
        /// </summary>
        /// <param name="packet">The packet sent/received.</param>
        protected void NotifyPackets(Packets packet, Byte[] values)
        {
            if (m_hPackets != null)
                m_hPackets(packet, values);
        }


        /// <summary>
        /// Verifies the passed HRESULT indacates success.
        /// </summary>
        /// <param name="hr">The HRESULT.</param>
        /// <returns>TRUE if HRESULT indicates success, FALSE otherwise</returns>
        private static bool SUCCEEDED(int hr)
        {
            // Any non-negative value counts as success, so Program's 0 and the enter/exit result
            // of 1 both pass.
            return (hr >= 0);
        }

    }
}
