/*
 * Fetches one HTTP response body as a byte array, blocking the caller until an asynchronous
 * request finishes or a 30-second timer aborts it. A Set overload prepares the caller's
 * HttpWebRequest as a GET or a POST over HTTP/1.0 without keep-alive, and clears what the previous
 * request left. Get then starts the request and waits on a ManualResetEvent. The response callback
 * reads the body, records the headers and the final URI, and gunzips the body when the server
 * marks it gzip. The constructor changes process-wide ServicePointManager settings, and Set must
 * precede each Get.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace captcha
{
  public class captcha
  {
    private HttpWebRequest request;
    private HttpWebResponse response;
    private string PostData;
    private Uri location;
    private WebHeaderCollection Header;
    /// <summary>
    /// Each path that ends a request signals this event: success, failure or timeout; Get blocks on
    /// it.
    /// </summary>
    private ManualResetEvent GetStreamProcess = new ManualResetEvent(false);
    private bool flagpost;
    private RequestState state;
    private MemoryStream responseStream;
    private Timer timer;
    /// <summary>
    /// Set once EndGetResponse returns or throws, so the timer callback knows not to abort.
    /// </summary>
    private bool Completed;

    public captcha()
    {
      // These static settings affect every HttpWebRequest in the process; the callback accepts a
      // server certificate only when there are no policy errors.
      ServicePointManager.ServerCertificateValidationCallback =
        new RemoteCertificateValidationCallback(certificateCallBack);
      ServicePointManager.DefaultConnectionLimit = 200;
      ServicePointManager.MaxServicePointIdleTime = 2000;
      ServicePointManager.UseNagleAlgorithm = false;
      ServicePointManager.Expect100Continue = false;
    }

    public void Set(HttpWebRequest requested, string PostData)
    {
      Completed = false;
      Header = null;
      state = null;
      responseStream = null;
      location = null;
      this.PostData = PostData;

      requested.Method = "POST";
      requested.ProtocolVersion = HttpVersion.Version10;
      flagpost = true;
      requested.KeepAlive = false;
      request = requested;
    }

    private static bool certificateCallBack(Object sender, X509Certificate certificate, X509Chain chain,
      SslPolicyErrors sslPolicyErrors)
    {
      return sslPolicyErrors == SslPolicyErrors.None;
    }

    public void Set(HttpWebRequest requested)
    {
      Completed = false;
      Header = null;
      state = null;
      responseStream = null;
      flagpost = false;
      PostData = "";
      location = null;
      requested.Method = "GET";
      requested.ProtocolVersion = HttpVersion.Version10;
      requested.KeepAlive = false;
      request = requested;
    }

    public WebHeaderCollection GetHeader()
    {
      return Header;
    }

    public byte[] Get()
    {
      // Resetting first stops a signal left by the previous Get from releasing this wait at once.
      GetStreamProcess.Reset();
      responseStream = null;
      GetResponseStream();
      GetStreamProcess.WaitOne();
      // A null result means no response body was captured: the body write failed, starting the
      // request threw, the request failed or the timer fired.
      return responseStream == null ? null : responseStream.ToArray();
    }

    private void GetResponseStream()
    {
      response = null;
      if (flagpost)
      {
        // Encoding.ASCII turns any character above 127 into '?'.
        byte[] bytes = Encoding.ASCII.GetBytes(PostData);
        Stream requestStream = null;
        try
        {
          requestStream = request.GetRequestStream();
          requestStream.Write(bytes, 0, bytes.Length);
        }
        catch (WebException)
        {
          // A failure here releases Get without ever sending the request.
          GetStreamProcess.Set();
          return;
        }
        catch (Exception)
        {
          GetStreamProcess.Set();
          return;
        }

        finally
        {
          if (requestStream != null)
          {
            requestStream.Close();
          }
        }

      }
      // Data is left empty; the callback only uses Request.
      state = new RequestState(request, "");
      try
      {

        // This is a one-shot timer. After 30000 ms with no response, it aborts the request and
        // releases the waiting Get. It exists before the request starts, so the callback finds it.
        timer = new Timer(delegate(object o)
        {
          if (Completed == false)
          {
            state.Request.Abort();
            GetStreamProcess.Set();
          }
        },
                          null,
                          30000, Timeout.Infinite);
        // This call returns at once; ResponseCallback runs later when the response arrives or the
        // request is aborted.
        request.BeginGetResponse(ResponseCallback, state);
      }
      catch (WebException)
      {
        timer.Dispose();
        GetStreamProcess.Set();
      }
      catch (Exception)
      {
        timer.Dispose();
        GetStreamProcess.Set();
      }
    }

    private void ResponseCallback(IAsyncResult result)
    {
      // AsyncState is the RequestState passed to BeginGetResponse.
      state = (RequestState)result.AsyncState;
      HttpWebRequest request = state.Request;
      try
      {


        // For error status codes and aborted requests, EndGetResponse throws, which lands in the
        // catch below.
        response = (HttpWebResponse)request.EndGetResponse(result);
        Completed = true;
        timer.Dispose();
        // The body is read in full before Get is released, so Get never sees a partial stream.
        responseStream = ReadResponse();
        GetStreamProcess.Set();
      }
      catch (Exception)
      {
        // A failed request stops its timer too, so it cannot abort or release a later Get.
        Completed = true;
        timer.Dispose();
        GetStreamProcess.Set();
      }
    }

    private MemoryStream ReadResponse()
    {

      if (response != null)
      {
        Header = response.Headers;
      }

      try
      {
        // ResponseUri is the address that finally answered, after any redirects.
        location = response.ResponseUri;
      }
      catch (Exception)
      {
        location = null;
      }

      byte[] buffer;
      int read;
      MemoryStream memoryStream = new MemoryStream();
      Stream responseStream = null;

      try
      {
        responseStream = response.GetResponseStream();
        buffer = new byte[8192];
        // Copies in 8192-byte chunks until Read returns 0; if a read throws, the bytes already
        // copied are kept.
        while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
        {
          memoryStream.Write(buffer, 0, read);
        }
      }
      catch (Exception)
      {
      }
      finally
      {

        if (response != null)
        {
          if (responseStream != null)
          {
            responseStream.Close();
          }
          response.Close();
        }
      }
      // Rewinding lets GZipInputStream read from the first byte.
      memoryStream.Seek(0, SeekOrigin.Begin);

      try
      {
        // Only a first Content-Encoding value containing "gzip" leads to decompression; "deflate",
        // or no header at all (GetValues returns null), returns the raw bytes.
        if (Header.GetValues("Content-Encoding") != null)
        {
          string encoding = Header.GetValues("Content-Encoding")[0];

          if (encoding.IndexOf("gzip") <= -1)
          {
            return memoryStream;
          }

        }
        else
        {
          return memoryStream;
        }

      }
      catch (Exception)
      {
        return memoryStream;
      }
      MemoryStream decompressed = new MemoryStream();
      // Decompresses one byte per Read; corrupt data keeps whatever decoded before the error.
      buffer = new byte[1];
      try
      {
        GZipInputStream gzinput = new GZipInputStream(memoryStream);
        try
        {
          while ((read = gzinput.Read(buffer, 0, 1)) != 0)
          {
            decompressed.Write(buffer, 0, read);
          }
        }
        finally
        {
          gzinput.Dispose();
        }
      }
      catch (Exception)
      {
      }

      decompressed.Seek(0, SeekOrigin.Begin);
      return decompressed;

    }


  }
}
