/*
 * Tests helpers that are reached only directly: opening a HID device by VID and PID, building a
 * MAC address from a private byte table, the image resources, and the httpRequest calls. The HTTP
 * tests run a loopback server twice, once over plain HTTP with Basic authentication and once over
 * HTTPS with a self-signed certificate. Each checks the string, status code or exception that a
 * call gives back.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FwUpdate;
using Xunit;

namespace FwUpdate.Tests
{
    /// <summary>
    /// The parts that nothing in the window calls: HID_API's helpers, httpRequest, the flyers.
    /// </summary>
    public class PartsTests
    {
        [Fact]
        public void OpenHidDeviceFindsOnlyTheAttachedVidPid()
        {
            // VID 0x1234 with PID 0x0001 is the attached HID device. The open leaves its handle in
            // the static hidHandle, which is closed here before a PID that matches nothing is
            // tried.
            Assert.True(HID_API.bOpenHidDevice(0x1234, 0x0001));
            Assert.True(HID_API.CloseHandle(HID_API.hidHandle));
            Assert.False(HID_API.bOpenHidDevice(0x1234, 0x0002));
        }

        [Fact]
        public void GenerateMacAddrTakesSixDifferentValuesOfRangeArray()
        {
            // rangeArray is private and static, so reflection reads it.
            var range = (byte[])typeof(HID_API).GetField("rangeArray", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Each of twenty calls must give six distinct bytes, all taken from rangeArray.
            for (int run = 0; run < 20; run++)
            {
                HID_API.generateMACAddr();
                Assert.Equal(6, HID_API.MAC_ADDR.Distinct().Count());
                Assert.All(HID_API.MAC_ADDR, b => Assert.Contains(b, range));
            }
        }

        [Fact]
        public void EachFlyerIsABitmap()
        {
            // Resources exposes its images as non-public static properties. Thirteen of them are
            // of type Bitmap, and each getter must return one.
            var flyers = typeof(FwUpdate.Properties.Resources).GetProperties(BindingFlags.NonPublic | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(Bitmap)).ToList();
            Assert.Equal(13, flyers.Count);
            Assert.All(flyers, p => Assert.IsType<Bitmap>(p.GetValue(null)));
        }

        /// <summary>
        /// A camera on 127.0.0.1 that takes admin/secret and answers each request with its body.
        /// </summary>
        [Fact]
        public async Task HttpRequestSendsCredentialsAndReportsAWrongAccount()
        {
            // Binding to port 0 makes the system pick a free port. The port is then released so
            // that HttpListener can take it under an explicit prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string addr = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(addr + "/");
            listener.Start();
            string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret"));
            Task server = Task.Run(() =>
            {
                // Serves at most twenty requests; closing the listener makes GetContext throw,
                // which ends the task.
                for (int i = 0; i < 20 && listener.IsListening; i++)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    byte[] body = new byte[0];
                    // A correct Basic header gets back the method, path and request body. A GET to
                    // /info with no body therefore reads "GET /info ", trailing space included.
                    if (context.Request.Headers["Authorization"] == expected)
                        body = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " "
                            + new System.IO.StreamReader(context.Request.InputStream).ReadToEnd());
                    else
                    {
                        // Any other header gets a 401 with a Basic challenge and an empty body,
                        // which httpRequest must turn into its account message.
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                    }
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                Assert.Equal("GET /info ", await FWUpdate.httpRequest.get(addr, "/info", "admin", "secret", 5000));
                Assert.Equal("Failed - Account does not match", await FWUpdate.httpRequest.get(addr, "/info", "admin", "wrong", 5000));
                Assert.Equal("POST /set a=1", await FWUpdate.httpRequest.post(addr, "/set", "text/plain", Encoding.UTF8.GetBytes("a=1"), "admin", "secret"));
                Assert.Equal("Failed - Account does not match", await FWUpdate.httpRequest.post(addr, "/set", "text/plain", new byte[1], "root", "secret"));
                string res;
                // httpPostHelper returns the status code and hands the body back through res.
                Assert.Equal(200, FWUpdate.httpRequest.httpPostHelper(addr, "/vca", "text/plain", "on", "admin", "secret", out res));
                Assert.Equal("POST /vca on", res);
                // None of the calls may leave a process-wide certificate validation callback set.
                Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
            }
            finally
            {
                listener.Close();
            }
        }

        /// <summary>
        /// A server on 127.0.0.1 that answers each HTTPS request with "ok" under a self-signed
        /// certificate, which the standard checks refuse.
        /// </summary>
        [Fact]
        public async Task HttpRequestRefusesAServerCertificateThatFailsTheChecks()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            foreach (string args in new[] { "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=127.0.0.1",
                "pkcs12 -export -legacy -inkey key.pem -in cert.pem -out cert.pfx -passout pass:" })
                Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();
            var cert = new X509Certificate2(Path.Combine(dir, "cert.pfx"), "");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string addr = "https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            Task server = Task.Run(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    try
                    {
                        // If the client rejects the certificate, the handshake throws. The error
                        // is swallowed and the connection closed, so the loop can take the next
                        // client.
                        var ssl = new SslStream(client.GetStream());
                        ssl.AuthenticateAsServer(cert);
                        // One read takes the request and the reply is a fixed 200 with body ok, so
                        // any other result comes from the certificate check.
                        ssl.Read(new byte[4096], 0, 4096);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                        ssl.Write(reply, 0, reply.Length);
                    }
                    catch (Exception) { }
                    client.Close();
                }
            });
            try
            {
                // get and post report the refused connection as a string, while httpPostHelper
                // lets the WebException out.
                Assert.Equal("Failed - Cannot connect to camera", await FWUpdate.httpRequest.get(addr, "/info", "admin", "secret", 5000));
                Assert.Equal("Failed - Cannot connect to camera", await FWUpdate.httpRequest.post(addr, "/set", "text/plain", new byte[1], "admin", "secret"));
                string res;
                Assert.Throws<WebException>(() => FWUpdate.httpRequest.httpPostHelper(addr, "/vca", "text/plain", "on", "admin", "secret", out res));
            }
            finally
            {
                // Stopping the listener makes AcceptTcpClient throw and ends the server task.
                listener.Stop();
            }
        }
    }
}
