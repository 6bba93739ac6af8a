/*
 * Tests captcha against a throwaway HTTP server on the loopback address: each test starts Serve
 * with a handler, points a fresh request at the returned address, calls Set and then Get, and
 * checks what came back. Serve answers exactly one request and then shuts its listener, so a test
 * that makes two requests calls Serve twice.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace tests
{
    public class captchatests
    {
        // Answers one request on a free port of 127.0.0.1 with the handler and returns its address.
        private static string Serve(Action<HttpListenerContext> handler)
        {
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // so HttpListener can claim it for the prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The listener waits on a background task so the test thread can go on to send the
            // request that GetContext is waiting for.
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                handler(context);
                context.Response.Close();
                listener.Close();
            });
            return url;
        }

        private static void Write(HttpListenerContext context, byte[] body)
        {
            // The length is set before any byte is written, since the response's headers are fixed
            // once output starts.
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        [Fact]
        public void GetReturnsBodyAndHeaders()
        {
            string url = Serve(context =>
            {
                context.Response.AddHeader("X-Test", "yes");
                Write(context, Encoding.UTF8.GetBytes("hello"));
            });
            captcha.captcha requester = new captcha.captcha();
            requester.Set((HttpWebRequest)WebRequest.Create(url));
            Assert.Equal("hello", Encoding.UTF8.GetString(requester.Get()));
            Assert.Equal("yes", requester.GetHeader()["X-Test"]);
        }

        [Fact]
        public void PostSendsFormBody()
        {
            string method = null, body = null;
            string url = Serve(context =>
            {
                method = context.Request.HttpMethod;
                // The handler fills in method and body on the server task before it writes the
                // answer, so both are set by the time Get returns.
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Write(context, Encoding.UTF8.GetBytes("posted"));
            });
            captcha.captcha requester = new captcha.captcha();
            requester.Set((HttpWebRequest)WebRequest.Create(url), "user=a&pass=b");
            Assert.Equal("posted", Encoding.UTF8.GetString(requester.Get()));
            Assert.Equal("POST", method);
            Assert.Equal("user=a&pass=b", body);
        }

        [Fact]
        public void GzipAnswerIsUnpacked()
        {
            string text = "packed text, packed text, packed text";
            string url = Serve(context =>
            {
                MemoryStream packed = new MemoryStream();
                // The gzip stream is disposed before ToArray so its trailer is written into the
                // buffer.
                using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
                {
                    gzip.Write(Encoding.UTF8.GetBytes(text));
                }
                context.Response.AddHeader("Content-Encoding", "gzip");
                Write(context, packed.ToArray());
            });
            captcha.captcha requester = new captcha.captcha();
            requester.Set((HttpWebRequest)WebRequest.Create(url));
            Assert.Equal(text, Encoding.UTF8.GetString(requester.Get()));
        }

        [Fact]
        public void FailedRequestGivesNull()
        {
            string url = Serve(context => context.Response.StatusCode = 404);
            captcha.captcha requester = new captcha.captcha();
            requester.Set((HttpWebRequest)WebRequest.Create(url));
            Assert.Null(requester.Get());
            // The failed request's 30 s timer must not cut off the next request on the same instance.
            url = Serve(context =>
            {
                Thread.Sleep(27000);
                Write(context, Encoding.UTF8.GetBytes("late"));
            });
            // Worked timing: 5 s here plus the 27 s the handler waits puts the answer about 32 s
            // after the failed request began, past the point where a 30 s timer from it would
            // fire.
            Thread.Sleep(5000);
            requester.Set((HttpWebRequest)WebRequest.Create(url));
            Assert.Equal("late", Encoding.UTF8.GetString(requester.Get()));
        }
    }
}
