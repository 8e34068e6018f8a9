/*
 * Drives Form1 end to end on its own STA thread. It fills in the file and device boxes, picks the
 * CyUSB driver and clicks Update, then pumps messages until the button is enabled again and reads
 * the log. The log's last line is the status that the update thread posts last. The success case
 * also checks the step and packet lines.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using FwUpdate;
using Xunit;

namespace FwUpdate.Tests
{
    /// <summary>
    /// The start job: Form1 under a display (Xvfb), filled in and Update clicked.
    /// </summary>
    public class Form1Tests
    {
        [Theory]
        [InlineData(UpdateTests.CyUsbPath, false, "Update succeeded")]
        [InlineData(@"\\?\usb#vid_04b4&pid_9999#other", false, "Update failed at connecting to the USB device (-2)")]
        [InlineData(UpdateTests.CyUsbPath, true, "Update failed: ")]
        public void UpdateFromTheWindowLogsStepsPacketsAndResult(string devicePath, bool missingFile, string result)
        {
            string file;
            // The missing-file case adds a suffix to a path that was just written, so the update
            // throws and the form reports the exception's message.
            UpdateTests.MakeDld(4, out file);
            if (missingFile)
                file += ".missing";
            string log = null;
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new Form1())
                    {
                        // Showing the form creates its window handle, which the BeginInvoke calls
                        // from the update thread need.
                        form.Show();
                        Func<string, Control> find = name => form.Controls.Find(name, true)[0];
                        find("textBoxFile").Text = file;
                        find("textBoxDevice").Text = devicePath;
                        ((ComboBox)find("comboBoxDriver")).SelectedIndex = 1;
                        var update = (Button)find("buttonUpdate");
                        update.PerformClick();
                        DateTime deadline = DateTime.Now.AddSeconds(30);
                        // Posted log lines only run while messages are pumped. The final post
                        // re-enables the button, so the loop ends there or after 30 seconds.
                        while (!update.Enabled && DateTime.Now < deadline)
                        {
                            Application.DoEvents();
                            Thread.Sleep(10);
                        }
                        log = find("textBoxLog").Text;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are carried back and asserted on the test thread.
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            Assert.Null(error);
            string[] lines = log.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith(result, lines[lines.Length - 1]);
            if (result == "Update succeeded")
            {
                Assert.Contains("Step PARSEDDLD done", log);
                Assert.Contains("Step PROGRAM done: line 2 of 2", log);
                Assert.Contains("Step DISCONNECTFROMUSB done", log);
                Assert.Equal(6, Array.FindAll(lines, l => l.StartsWith("OUT: ")).Length);
                Assert.Equal(6, Array.FindAll(lines, l => l.StartsWith("IN: 00 20")).Length);
            }
        }
    }
}
