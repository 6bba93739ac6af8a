/*
 * Checks that account and version lists keep their count, order and field values through a save
 * and read, and that reading rejects a missing file or XML with another root. Accounts are read
 * back from a file path, while versions are read back from text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace tests
{
    public class xmloperationtests
    {
        [Fact]
        public void AccountListSurvivesSaveAndRead()
        {
            // GetTempFileName creates the file, so the save writes over an existing empty file.
            string path = Path.GetTempFileName();
            List<account.account> accounts = new List<account.account>
            {
                new account.account { Username = "alice", Password = "one" },
                new account.account { Username = "bob", Password = "two" }
            };
            xmloperation.xmloperation.SerializeToXML(accounts, path);
            List<account.account> read = xmloperation.xmloperation.DeserializeFromXML(path);
            // The file is deleted before the asserts so a failing assert leaves no file behind.
            File.Delete(path);
            Assert.Equal(2, read.Count);
            Assert.Equal("alice", read[0].Username);
            Assert.Equal("one", read[0].Password);
            Assert.Equal("bob", read[1].Username);
            Assert.Equal("two", read[1].Password);
        }

        [Fact]
        public void AccountListReadRejectsMissingAndForeignFiles()
        {
            string path = Path.GetTempFileName();
            // Deleting the fresh temp file leaves a path known not to exist.
            File.Delete(path);
            Assert.Throws<FileNotFoundException>(() => xmloperation.xmloperation.DeserializeFromXML(path));
            File.WriteAllText(path, "<notaccounts />");
            Assert.Throws<InvalidOperationException>(() => xmloperation.xmloperation.DeserializeFromXML(path));
            File.Delete(path);
        }

        [Fact]
        public void VersionListSurvivesSaveAndRead()
        {
            string path = Path.GetTempFileName();
            List<updatexml.updatexml> versions = new List<updatexml.updatexml>
            {
                new updatexml.updatexml { Version = "1.0", Url = "http://127.0.0.1/1.0.zip" },
                new updatexml.updatexml { Version = "1.1", Url = "http://127.0.0.1/1.1.zip" }
            };
            xmloperation.xmloperation.SerializeToVersionXML(versions, path);
            // Assert.Throws matches the exact type, so an empty path must surface as a plain
            // Exception, not a subclass of it.
            Assert.Throws<Exception>(() => xmloperation.xmloperation.SerializeToVersionXML(versions, ""));
            List<updatexml.updatexml> read = xmloperation.xmloperation.DeserializeFromVersionXML(File.ReadAllText(path));
            File.Delete(path);
            Assert.Equal(2, read.Count);
            Assert.Equal("1.0", read[0].Version);
            Assert.Equal("http://127.0.0.1/1.0.zip", read[0].Url);
            Assert.Equal("1.1", read[1].Version);
            Assert.Equal("http://127.0.0.1/1.1.zip", read[1].Url);
        }

        [Fact]
        public void VersionListReadRejectsForeignText()
        {
            // The text is parsed directly; no file is involved.
            Assert.Throws<InvalidOperationException>(() => xmloperation.xmloperation.DeserializeFromVersionXML("<notversions />"));
        }
    }
}
