/*
 * Converts account lists to and from XML files, and update lists to and from XML, with an
 * XmlSerializer built for each list type. The writers take a file path. The account reader checks
 * that the file exists first, while the update reader parses XML text already held in a string.
 * Both readers refuse DTDs and resolve nothing external. Most catch blocks rethrow a new exception
 * whose message is the full text of the original.
 */
using account;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using updatexml;

namespace xmloperation
{
    public static class xmloperation
    {
        public static void SerializeToXML(List<account.account> obj, String path)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<account.account>));
                using TextWriter sw = new StreamWriter(path);
                serializer.Serialize(sw, obj);
                sw.Close();
            }
            catch (IOException ex)
            {
                throw new IOException(ex.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception();
            }
        }

        public static List<account.account> DeserializeFromXML(String path)
        {
            // A missing path fails here with "File Not Exists" before anything is opened; the
            // FileNotFoundException catch still covers a file removed between this check and the
            // open.
            if (File.Exists(path))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<account.account>));
                    using TextReader sr = new StreamReader(path);
                    // Prohibit makes any DOCTYPE in the input raise an error, and the null
                    // resolver stops external resources from being fetched.
                    XmlReader reader = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                    List<account.account> accounts = (List<account.account>)serializer.Deserialize(reader);
                    sr.Close();
                    return accounts;
                }
                catch (FileNotFoundException fnfex)
                {
                    throw new FileNotFoundException(fnfex.ToString());
                }
                catch (InvalidOperationException ex)
                {
                    // XmlSerializer reports malformed or mismatched XML as
                    // InvalidOperationException; the rethrow keeps that type, but the message
                    // becomes the original's full text, stack trace included.
                    throw new InvalidOperationException(ex.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
            else
            {
                throw new FileNotFoundException("File Not Exists");
            }
        }

        public static void SerializeToVersionXML(List<updatexml.updatexml> obj, String path)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<updatexml.updatexml>));
                using TextWriter sw = new StreamWriter(path);
                serializer.Serialize(sw, obj);
                sw.Close();
            }
            catch (IOException ex)
            {
                throw new IOException(ex.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Takes the XML text itself, not a file path.
        /// </summary>
        public static List<updatexml.updatexml> DeserializeFromVersionXML(String str)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<updatexml.updatexml>));
                // The text is encoded to bytes with Encoding.Default so XmlReader can read it from
                // a stream.
                var stream = new MemoryStream(Encoding.Default.GetBytes(str));
                XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                List<updatexml.updatexml> updates = (List<updatexml.updatexml>)serializer.Deserialize(reader);
                stream.Close();
                return updates;
            }
            catch (InvalidOperationException ioex)
            {
                throw new InvalidOperationException(ioex.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

    }
}
