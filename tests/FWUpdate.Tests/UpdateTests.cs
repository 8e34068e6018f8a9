/*
 * Runs UpdateFirmware of both bootloaders against the attached HID device (VID 0x1234, PID 0x0001)
 * and CyUSB device (VID 0x04B4, PID 0x1004). It records each step event and a copy of each packet.
 * It then checks the order of steps and the layout of every packet built from a generated DLD
 * file. It also checks the result codes for an unknown device and a refused packet, and that bad
 * files throw before any event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FwUpdate;
using Xunit;

// The simulated devices and the drivers' handles are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FwUpdate.Tests
{
    /// <summary>
    /// Firmware updates through the bootloaders, as Form1 joins them, on the stand-in devices.
    /// </summary>
    public class UpdateTests
    {
        public const string HidPath = @"\\?\hid#vid_1234&pid_0001#fwupdate#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        public const string CyUsbPath = @"\\?\usb#vid_04b4&pid_1004#fwupdate";

        /// <summary>
        /// Writes a DLD file of 78-byte lines; returns the lines' bytes.
        /// </summary>
        public static byte[][] MakeDld(int lineCount, out string file)
        {
            byte[][] lines = new byte[lineCount][];
            for (int n = 0; n < lineCount; n++)
                lines[n] = Enumerable.Range(0, 78).Select(i => (byte)(n * 37 + i * 7 + 3)).ToArray();
            file = Path.GetTempFileName();
            File.WriteAllLines(file, lines.Select(l => BitConverter.ToString(l).Replace("-", "")));
            return lines;
        }

        private static IBootloader Create(string driver)
        {
            return driver == "HID" ? (IBootloader)new CUSB_HID_Bootloader() : new CUSB_CyUSB_Bootloader();
        }

        private static int Run(IBootloader bootloader, string file, string path, List<Steps> steps, List<byte[]> outs, List<byte[]> ins)
        {
            bootloader.OnStatusChange += (step, values) => steps.Add(step);
            // Packets are cloned because a driver may reuse the buffer after the event.
            bootloader.OnSendPacket += (packet, data) => (packet == Packets.OUT ? outs : ins).Add((byte[])data.Clone());
            return bootloader.UpdateFirmware(file, path);
        }

        [Theory]
        [InlineData("HID", HidPath, 78)]
        [InlineData("CyUSB", CyUsbPath, 64)]
        public void UpdateSendsEachLineAsTheRulesMakeIt(string driver, string path, int enterLength)
        {
            string file;
            byte[][] lines = MakeDld(4, out file);
            var steps = new List<Steps>();
            var outs = new List<byte[]>();
            var ins = new List<byte[]>();

            Assert.Equal(1, Run(Create(driver), file, path, steps, outs, ins));

            // With four lines, the first goes in the enter packet and the last in the exit packet,
            // and the two between are programmed.
            Assert.Equal("PARSEDDLD CONNECTTOUSB ENTERBOOTLOADER PROGRAM PROGRAM EXITBOOTLOADER DISCONNECTFROMUSB",
                string.Join(" ", steps));
            // Six packets each way: enter, two halves for each of the two middle lines, then exit.
            Assert.Equal(6, outs.Count);
            Assert.Equal(6, ins.Count);
            Assert.All(ins, reply => Assert.Equal(0x20, reply[1]));
            // The enter and exit packets carry the line's first 78 bytes over HID and its first 64
            // over CyUSB.
            Assert.Equal(lines[0].Take(enterLength), outs[0]);
            Assert.Equal(lines[3].Take(enterLength), outs[5]);
            for (int k = 1; k <= 2; k++)
            {
                for (int half = 0; half < 2; half++)
                {
                    byte[] packet = outs[2 * k - 1 + half];
                    Assert.Equal(64, packet.Length);
                    Assert.Equal(lines[k].Take(12), packet.Take(12));
                    Assert.Equal(half, packet[12]);
                    Assert.Equal(lines[k].Skip(12 + 32 * half).Take(32), packet.Skip(13).Take(32));
                    Assert.Equal((byte)(packet.Take(45).Sum(b => b) % 256), packet[45]);
                    Assert.All(packet.Skip(46), b => Assert.Equal(0, b));
                }
            }
        }

        [Theory]
        [InlineData("HID", @"\\?\hid#vid_1234&pid_0002#other")]
        [InlineData("CyUSB", @"\\?\usb#vid_04b4&pid_9999#other")]
        public void UnknownDeviceFailsToConnectWithNothingSent(string driver, string path)
        {
            string file;
            MakeDld(3, out file);
            var steps = new List<Steps>();
            var packets = new List<byte[]>();

            // One list takes both directions, so it must stay empty; connecting fails with -2
            // after only the parse step.
            Assert.Equal(-2, Run(Create(driver), file, path, steps, packets, packets));
            Assert.Equal("PARSEDDLD", string.Join(" ", steps));
            Assert.Empty(packets);
        }

        [Fact]
        public void HidDeviceRefusingTheEnterPacketFailsTheUpdate()
        {
            string file = Path.GetTempFileName();
            // The empty first line gives an empty enter packet; the HID device refuses it and the
            // update returns -3.
            File.WriteAllLines(file, new[] { "", "0011", "0011" });
            var steps = new List<Steps>();
            var packets = new List<byte[]>();

            Assert.Equal(-3, Run(Create("HID"), file, HidPath, steps, packets, packets));
            Assert.Equal("PARSEDDLD CONNECTTOUSB", string.Join(" ", steps));
        }

        [Fact]
        public void BadFilesThrowBeforeAnythingIsSent()
        {
            string nonHex = Path.GetTempFileName();
            File.WriteAllLines(nonHex, new[] { "0011", "00ZZ", "0011" });
            var steps = new List<Steps>();
            var packets = new List<byte[]>();
            IBootloader bootloader = Create("CyUSB");

            // Non-hex digits, a missing file and an empty path each throw before any step event or
            // packet.
            Assert.Throws<FormatException>(() => Run(bootloader, nonHex, CyUsbPath, steps, packets, packets));
            Assert.Throws<FileNotFoundException>(() => bootloader.UpdateFirmware(nonHex + ".missing", CyUsbPath));
            Assert.Throws<ArgumentException>(() => bootloader.UpdateFirmware("", CyUsbPath));
            Assert.Empty(steps);
            Assert.Empty(packets);
        }
    }
}
