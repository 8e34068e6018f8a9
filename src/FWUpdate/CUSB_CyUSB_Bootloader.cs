namespace FwUpdate
{
    using System;

    /// <summary>
    /// Provides the functionnality to update FW on the
    /// devcie using the CyUSB SDK.
    /// </summary>
    public class CUSB_CyUSB_Bootloader : CUSBBootloader
    {

        /// <summary>
        /// Create new instance.
        /// </summary>
        public CUSB_CyUSB_Bootloader()
        {
            // All reads and writes of this bootloader go through the CyUSB transport.
            m_Transport = new CDriver_CyUSB();
        }

        /// <summary>
        /// Enter the Bootloader.
        /// </summary>
        /// <param name="data">Data packet.</param>
        protected override int EnterBootloader(byte[] data)
        {
            // Enter the bootloader 

            bool bResult;

            // Only the first 64 bytes of the parsed line are sent, and line bytes 64-77 are
            // dropped. This requires data to hold at least 64 bytes; ParseDldFile always supplies
            // 78.
            Byte[] packet = new Byte[64];
            for (int i = 0; i < packet.Length; i++)
                packet[i] = data[i];

            bResult = m_Transport.WriteData(ref packet);
            // The packet is reported before the write result is checked, so a failed attempt still
            // appears in the packet log. The IN report below follows the same order.
            NotifyPackets(Packets.OUT, packet);
            if (bResult == false)
                return -1;

            // ask the IN packet
            Byte[] result;
            bResult = m_Transport.ReadData(out result);
            NotifyPackets(Packets.IN, result);
            if (bResult == false)
                return -1;
            else
                return 1;
        }


        /// <summary>
        /// Exit the Bootloader.
        /// </summary>
        /// <param name="data">Data packet.</param>
        protected override int ExitBootloader(byte[] data)
        {
            // Exit the bootloader 

            bool bResult;

            // Same 64-byte truncation as EnterBootloader. The last file line supplies the exit
            // packet.
            Byte[] packet = new Byte[64];
            for (int i = 0; i < packet.Length; i++)
                packet[i] = data[i];

            bResult = m_Transport.WriteData(ref packet);
            // Reported even when the write failed, as in EnterBootloader.
            NotifyPackets(Packets.OUT, packet);
            if (bResult == false)
                return -1;

            // ask the IN packet
            Byte[] result;
            bResult = m_Transport.ReadData(out result);
            NotifyPackets(Packets.IN, result);
            if (bResult == false)
                return -1;
            else
                return 1;

        }
    }
}
