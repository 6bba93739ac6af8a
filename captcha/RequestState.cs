/*
 * Pairs an HTTP request with a string so both travel as one asynchronous state object.
 */
using System.Net;


namespace captcha
{
  internal class RequestState
  {
    public HttpWebRequest Request;
    public string Data;

    public RequestState(HttpWebRequest request, string data)
    {
      Request = request;
      Data = data;
    }
  }
}
