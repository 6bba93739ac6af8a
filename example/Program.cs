/*
 * Fetches the address given as the first argument, reads the answer as a version list and prints
 * one line per entry. It exits with 1 when the request fails and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace example
{
    /// <summary>
    /// Fetches a version list with captcha and prints each entry: dotnet run --project example -- URL
    /// </summary>
    public static class program
    {
        public static int Main(string[] args)
        {
            captcha.captcha requester = new captcha.captcha();
            requester.Set((HttpWebRequest)WebRequest.Create(args[0]));
            byte[] body = requester.Get();
            if (body == null)
            {
                Console.WriteLine("request failed: " + args[0]);
                return 1;
            }
            // The body is decoded as UTF-8 and parsed from text, not from a file path.
            List<updatexml.updatexml> versions = xmloperation.xmloperation.DeserializeFromVersionXML(Encoding.UTF8.GetString(body));
            foreach (updatexml.updatexml version in versions)
            {
                Console.WriteLine(version.Version + " " + version.Url);
            }
            return 0;
        }
    }
}
