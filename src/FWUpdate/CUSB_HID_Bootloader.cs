namespace FwUpdate
{
    /// <summary>
    /// Provides the functionnality to update FW on the devcie using the HID driver.
    /// </summary>
    public class CUSB_HID_Bootloader : CUSBBootloader
    {

        public CUSB_HID_Bootloader()
        {
            // All reads and writes of this bootloader go through the HID transport.
            m_Transport = new CDriver_HID();
        }

        /// <summary>
        /// Enter the Bootloader.
        /// </summary>
        /// <param name="data">Data packet.</param>
        protected override int EnterBootloader(byte[] data)
        {
            // Enter the bootloader
            if (m_Transport.WriteData(ref data) == false)
                return -1;
            else
                NotifyPackets(Packets.OUT, data);

            byte[] result;

            if (m_Transport.ReadData(out result) == false)
                return -1;
            else
            {
                NotifyPackets(Packets.IN, result);
                return 1;
            }
        }



        /// <summary>
        /// Exit the Bootloader.
        /// </summary>
        /// <param name="data">Data packet.</param>
        protected override int ExitBootloader(byte[] data)
        {
            if (m_Transport.WriteData(ref data) == false)
                return -1;
            else
                NotifyPackets(Packets.OUT, data);


            byte[] result;
            // The read result is not checked here. Once the write succeeds, exit is reported as
            // successful with a return of 1.
            m_Transport.ReadData(out result);
            NotifyPackets(Packets.IN, result);
            return 1;
        }


    }
}
