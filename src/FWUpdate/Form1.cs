using System;
using System.Threading;
using System.Windows.Forms;

namespace FwUpdate
{
    /// <summary>
    /// The firmware update window: writes a DLD file into a device through the chosen driver.
    /// </summary>
    public partial class Form1 : Form
    {
        #region GLOBAL VARIABLES

        /// <summary>
        /// What UpdateFirmware's negative results -1 to -6 mean, in that order.
        /// </summary>
        private static readonly string[] m_FailedSteps =
        {
            "parsing the DLD file", "connecting to the USB device", "entering the bootloader",
            "programming", "exiting the bootloader", "disconnecting from the USB device"
        };

        #endregion

        #region METHOD DEFINITION

        public Form1()
        {
            InitializeComponent();
            comboBoxDriver.SelectedIndex = 0;
        }

        /// <summary>
        /// Lets the user pick the DLD file.
        /// </summary>
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                textBoxFile.Text = openFileDialog1.FileName;
        }

        /// <summary>
        /// Runs the update on the chosen driver off the UI thread.
        /// </summary>
        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            IBootloader bootloader;
            if (comboBoxDriver.SelectedIndex == 0)
                bootloader = new CUSB_HID_Bootloader();
            else
                bootloader = new CUSB_CyUSB_Bootloader();
            bootloader.OnStatusChange += Bootloader_OnStatusChange;
            bootloader.OnSendPacket += Bootloader_OnSendPacket;

            string filePath = textBoxFile.Text;
            string devicePath = textBoxDevice.Text;
            buttonUpdate.Enabled = false;
            labelStatus.Text = "Updating...";
            textBoxLog.Clear();

            new Thread(() =>
            {
                string status;
                try
                {
                    int result = bootloader.UpdateFirmware(filePath, devicePath);
                    if (result >= 0)
                        status = "Update succeeded";
                    else
                        status = "Update failed at " + m_FailedSteps[-result - 1] + " (" + result + ")";
                }
                catch (Exception ex)
                {
                    status = "Update failed: " + ex.Message;
                }
                BeginInvoke((MethodInvoker)delegate
                {
                    AppendLog(status);
                    labelStatus.Text = status;
                    buttonUpdate.Enabled = true;
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Shows each completed step.
        /// </summary>
        private void Bootloader_OnStatusChange(Steps STEP, object[] result)
        {
            string text = "Step " + STEP + " done";
            if (STEP == Steps.PROGRAM)
                text += ": line " + result[0] + " of " + result[1];
            BeginInvoke((Action<string>)AppendLog, text);
        }

        /// <summary>
        /// Shows each packet sent (OUT) and received (IN).
        /// </summary>
        private void Bootloader_OnSendPacket(Packets packet, byte[] data)
        {
            // The HID driver reuses its input buffer, so the bytes are formatted here.
            string text = packet + ": " + BitConverter.ToString(data).Replace("-", " ");
            BeginInvoke((Action<string>)AppendLog, text);
        }

        private void AppendLog(string text)
        {
            textBoxLog.AppendText(text + Environment.NewLine);
        }

        #endregion
    }
}
