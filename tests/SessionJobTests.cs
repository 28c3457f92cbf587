/*
 * Exercises document archiving, number generation, the session object and logging, using the
 * ticket and working folder from the base class. The helpers chain together. WriteFile puts text
 * into a uniquely named file, and AddDocument uploads it and inserts a DOCUMENT row that points at
 * the archived name. Versions then reads the archived contents back, oldest first, so tests can
 * compare bytes. Each test creates its own document, so no test relies on rows made by another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using belrovio.CoreLibrary;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace belrovio.CoreLibrary.Tests
{
    /// <summary>
    /// Document archive, numbers, the workstation-client session and logging.
    /// </summary>
    public class SessionJobTests : StandInTests
    {
        private static string WriteFile(string text)
        {
            // The "N" format gives 32 hex digits without dashes, so each call produces a fresh
            // name in Folder and one test's file never overwrites another's.
            var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        private byte[] AddDocument(string text, out string fileName)
        {
            // AddFile returns the archive's file name rather than the local path. That name links
            // the DOCUMENT row to its ARCHIVE rows, and the returned record key is what
            // UpdateDocument and AddDocumentVersion take.
            fileName = CasGwHelper.AddFile(_Ticket, WriteFile(text));
            return CasGwHelper.InsertRecord(_Ticket, "DOCUMENT", new Dictionary<string, object> { { "FILENAME", fileName } }, null);
        }

        private DataRowCollection Versions(string fileName)
        {
            // ToSqlString turns the name into a SQL literal for concatenation, and ORDER BY
            // VERSION puts the oldest version at index 0.
            return CasGwHelper.QueryData(_Ticket, "SELECT FILEDATA, VERSIONCOMMENT FROM ARCHIVE WHERE FILENAME = " + ValueConverter.ToSqlString(fileName) + " ORDER BY VERSION").Rows;
        }

        [Fact]
        public void AddFileArchivesFirstVersion()
        {
            string fileName;
            AddDocument("first", out fileName);

            Assert.EndsWith(".txt", fileName);
            var versions = Versions(fileName);
            Assert.Equal(1, versions.Count);
            Assert.Equal(Encoding.UTF8.GetBytes("first"), versions[0]["FILEDATA"]);
        }

        [Fact]
        public void UpdateDocumentReplacesNewestVersion()
        {
            string fileName;
            var document = AddDocument("first", out fileName);

            Assert.True(CasGwHelper.UpdateDocument(_Ticket, document, WriteFile("second")));
            var versions = Versions(fileName);
            // A count that stays at 1 shows the update overwrote the stored version instead of
            // appending a new one.
            Assert.Equal(1, versions.Count);
            Assert.Equal(Encoding.UTF8.GetBytes("second"), versions[0]["FILEDATA"]);
        }

        [Fact]
        public void AddDocumentVersionKeepsBothWithComment()
        {
            string fileName;
            var document = AddDocument("first", out fileName);

            Assert.True(CasGwHelper.AddDocumentVersion(_Ticket, document, WriteFile("second"), "Reviewed", null));
            var versions = Versions(fileName);
            Assert.Equal(2, versions.Count);
            Assert.Equal(Encoding.UTF8.GetBytes("first"), versions[0]["FILEDATA"]);
            Assert.Equal(Encoding.UTF8.GetBytes("second"), versions[1]["FILEDATA"]);
            // The comment passed to AddDocumentVersion lands only on the new, second version.
            Assert.Equal("Reviewed", versions[1]["VERSIONCOMMENT"]);
        }

        [Fact]
        public void NewNumbersCountUp()
        {
            var first = int.Parse(CasGwHelper.GenerateNewNumber(_Ticket, "ADDRESS", "CUSTNO"));
            // The values are compared as integers, so a first number of 41 must be followed by 42
            // on the next call for the same table and field.
            Assert.Equal(first + 1, int.Parse(CasGwHelper.GenerateNewNumber(_Ticket, "ADDRESS", "CUSTNO")));
        }

        [Fact]
        public void SessionLogsInAndDisposeLogsOut()
        {
            string ticket;
            using (var session = new CasGwSession(null, "CRM", "robert", "secret", false))
            {
                Assert.True(session.LoggedOn);
                Assert.Equal("Robert", session.UserName);
                // The inner session for another user is disposed early, yet the outer ticket is
                // still used below, so ending one session must not end the other.
                using (var other = new CasGwSession(null, "CRM", "admin", "", false))
                    Assert.Equal("Admin", other.UserName);
                ticket = session.SessionTicket;
                Assert.NotNull(CasGwHelper.CreateDataService(ticket));
            }
            // Once Dispose has logged out, the same ticket is rejected.
            Assert.ThrowsAny<Exception>(() => CasGwHelper.CreateDataService(ticket));

            // A failed logon does not throw; it leaves LoggedOn false and no ticket.
            var failed = new CasGwSession(null, "CRM", "nobody", "", false);
            Assert.False(failed.LoggedOn);
            Assert.Null(failed.SessionTicket);
        }

        [Fact]
        public void TraceWritesThroughLog4net()
        {
            Trace.Debug("configured");
            var appender = new MemoryAppender();
            // The appender is attached after the Trace.Debug call, so that message is not among
            // its events and index 0 holds the InsertRecord entry.
            BasicConfigurator.Configure(appender);

            CasGwHelper.InsertRecord(_Ticket, "ADDRESS", new Dictionary<string, object>(), null);
            Assert.Equal("InsertRecord(ADDRESS)", appender.GetEvents()[0].RenderedMessage);
        }
    }
}
