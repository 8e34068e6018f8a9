/*
 * Sends GET and POST requests with network credentials to an address-plus-path URL and reports the
 * outcome either as the response body or as fixed failure text. All three calls share one
 * certificate callback that accepts a server certificate only when the TLS checks report no policy
 * errors. The two async methods use HttpClient and map every failure to a message string. The
 * synchronous POST helper uses HttpWebRequest and returns the numeric status code, with the body
 * in an out parameter. No state is kept between calls.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Threading.Tasks;

namespace FWUpdate
{
    class httpRequest
    {
        private static bool ValidateCertificate(object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Accept only certificates that pass the standard checks.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// The caller tells success from failure only by the returned text: a 2xx response yields
        /// the raw body, a 401 yields the account message, and anything else, including a thrown
        /// exception, yields the connection message.
        /// </summary>
        public static async Task<string> get(string addr, string path, string id, string pw, int timeout)
        {
            string url = addr + path;

            try
            {
                var handler = new HttpClientHandler
                {
                    Credentials = new NetworkCredential(id, pw),
                    ServerCertificateCustomValidationCallback = ValidateCertificate,
                };

                using (var client = new HttpClient(handler))
                {
                    // The timeout is in milliseconds, so 5000 gives five seconds. A zero or
                    // negative value makes this setter throw, which the catch below turns into the
                    // connection failure message.
                    client.Timeout = TimeSpan.FromMilliseconds(timeout);

                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    var response = await client.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                        return response.Content.ReadAsStringAsync().Result;
                    else if(response.StatusCode == HttpStatusCode.Unauthorized)
                        return "Failed - Account does not match";
                    else
                        return "Failed - Cannot connect to camera";
                }
            }
            catch (Exception)
            {
                return "Failed - Cannot connect to camera";
            }
        }

        /// <summary>
        /// Returns the HTTP status code, for example 200, and sets res to the response body. If a
        /// WebException is caught, it returns -1 and sets res to a fixed message.
        /// </summary>
        public static int httpPostHelper(string addr, string path, string header, string body, string id, string pw, out string res)
        {
            var url = addr + path;

            var httpWebReq = (HttpWebRequest)WebRequest.Create(url);
            httpWebReq.ServerCertificateValidationCallback = ValidateCertificate;
            httpWebReq.Credentials = new NetworkCredential(id, pw);
            httpWebReq.ContentType = header;
            httpWebReq.Method = "POST";
            // The body is written before the try block, so an exception while opening or writing
            // the request stream reaches the caller instead of producing -1.
            using (var streamWriter = new StreamWriter(httpWebReq.GetRequestStream()))
            {
                streamWriter.Write(body);
            }

            try  //returns 401 if wrong password
            {
                var response = (HttpWebResponse)httpWebReq.GetResponse();
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    res = reader.ReadToEnd();
                    return (int)response.StatusCode;
                }
            }
            catch (WebException wx)    //WebException for 400+ http response code, ProtocolError:401 Unauthorized
            {
                // The error response stream is closed so the connection is released. Its content
                // is discarded, and the status code is not reported.
                var errorStream = (wx.Response as HttpWebResponse)?.GetResponseStream();

                if (errorStream != null)
                    errorStream.Close();
                res = "Failed to activate vca";
                return -1;
            }
        }

        /// <summary>
        /// The body bytes are sent unchanged, with header used as the Content-Type. No timeout is
        /// set here, so HttpClient's default of 100 seconds applies.
        /// </summary>
        public static async Task<string> post(string addr, string path, string header, byte[] body, string id, string pw)
        {
            string url = addr + path;
            try
            {
                var handler = new HttpClientHandler
                {
                    Credentials = new NetworkCredential(id, pw),
                    ServerCertificateCustomValidationCallback = ValidateCertificate,
                };

                using (var client = new HttpClient(handler))
                {
                    using (var content = new ByteArrayContent(body))
                    {
                        content.Headers.ContentType = new MediaTypeHeaderValue(header);
                        var response = await client.PostAsync(url, content);

                        if (response.IsSuccessStatusCode)
                            return response.Content.ReadAsStringAsync().Result;
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                            return "Failed - Account does not match";
                        else
                            return "Failed - Cannot connect to camera";
                    }
                }
            }
            catch (Exception)
            {
                return "Failed - Cannot connect to camera";
            }
        }
    }
}
