/*
 * Integration tests that drive CasGwHelper against the CrmServer classes. xUnit builds a new
 * test-class instance for each test, so the base constructor creates a fresh CRM database and logs
 * in once per test. Each test then inserts, updates, queries, links or lists records through the
 * helper and checks what lands in the tables. Parallel runs are switched off because the folder
 * and the session list are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using belrovio.CoreLibrary;
using CrmServerStandIn;
using gWServices_dotnet;
using Xunit;

// The stand-in keeps its folder and sessions in static state, shared by all test classes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace belrovio.CoreLibrary.Tests
{
    /// <summary>
    /// Each test logs in to a fresh database of the server stand-in.
    /// </summary>
    public abstract class StandInTests
    {
        /// <summary>
        /// One shared folder is used. CreateDatabase deletes CRM.db before each test, so rows from
        /// one test never reach the next.
        /// </summary>
        protected static readonly string Folder = Path.Combine(Path.GetTempPath(), "corelibrary-tests");
        protected readonly string _Ticket;

        protected StandInTests()
        {
            CrmServer.CreateDatabase(Folder, "CRM");
            // CrmServer.Login ignores the password and matches the user name without regard to
            // case. So "admin" logs in the stored user Admin.
            Assert.True(CasGwHelper.LoginCasGw("admin", "secret", null, "CRM", out _Ticket));
        }
    }

    /// <summary>
    /// Login and record jobs through the helper.
    /// </summary>
    public class RecordJobTests : StandInTests
    {

        /// <summary>
        /// Returns the new record's GUID bytes, which the tests put into WHERE clauses through
        /// ToSqlString.
        /// </summary>
        private byte[] InsertAddress(string company, int employees)
        {
            var values = new Dictionary<string, object> { { "COMPNAME", company }, { "EMPLOYEES", employees } };
            return CasGwHelper.InsertRecord(_Ticket, "ADDRESS", values, null);
        }

        [Fact]
        public void LoginGivesTicketAndLogoutEndsIt()
        {
            // Login builds tickets as the machine name, "@" and eight random digits.
            Assert.Matches("^" + Environment.MachineName + "@[0-9]{8}$", _Ticket);
            CasGwHelper.LogoutCasGw(_Ticket);
            // Logout removes the ticket from the session list, so binding a new service to it must
            // throw.
            Assert.ThrowsAny<Exception>(() => CasGwHelper.CreateDataService(_Ticket));
        }

        [Fact]
        public void LoginFailsForUnknownUserOrDatabase()
        {
            string ticket;
            Assert.False(CasGwHelper.LoginCasGw("nobody", "", null, "CRM", out ticket));
            // A failed login leaves the out ticket null or empty.
            Assert.True(String.IsNullOrEmpty(ticket));
            // Login also fails when no database file of that name exists.
            Assert.False(CasGwHelper.LoginCasGw("admin", "", null, "MISSING", out ticket));
        }

        [Fact]
        public void TicketErrorsThrowCasGwException()
        {
            // Unknown, empty and malformed tickets, and a session id that is not an array, must
            // all raise CasGwException.
            Assert.Throws<CasGwException>(() => CasGwHelper.LogoutCasGw("@00001234"));
            Assert.Throws<CasGwException>(() => CasGwHelper.LogoutCasGw(""));
            Assert.Throws<CasGwException>(() => CasGwHelper.CreateDataService("no ticket"));
            Assert.Throws<CasGwException>(() => CasGwHelper.CreateSessionService("not an array"));
        }

        [Fact]
        public void ConnectedDatabasesAreListed()
        {
            string databases;
            Assert.True(CasGwHelper.GetConnectedDatabases(null, out databases));
            // Only CRM.db lies in this folder, so the list is just "CRM" with no separator.
            Assert.Equal("CRM", databases);
        }

        [Fact]
        public void InsertedRecordIsReadBack()
        {
            // The apostrophe in the name checks that the value survives the insert and the read
            // back unchanged.
            var guid = InsertAddress("O'Neil Ltd", 12);

            var record = CasGwHelper.GetRecord(_Ticket, "SELECT * FROM ADDRESS WHERE GGUID = " + ValueConverter.ToSqlString(guid));
            Assert.Equal("O'Neil Ltd", record["COMPNAME"]);
            // EMPLOYEES comes back as a long (12L), because the reader gives integer columns as
            // Int64.
            Assert.Equal(12L, record["EMPLOYEES"]);
            // With no journal user given, INSERTUSER is the user name as stored, Admin, not the
            // "admin" typed at login.
            Assert.Equal("Admin", record["INSERTUSER"]);
            Assert.Null(CasGwHelper.GetRecord(_Ticket, "SELECT * FROM ADDRESS WHERE COMPNAME = 'none'"));
        }

        [Fact]
        public void UpdatedRecordKeepsJournalUser()
        {
            var guid = InsertAddress("Old", 1);
            // The journal user "Importer" replaces the session user in UPDATEUSER.
            CasGwHelper.UpdateRecord(_Ticket, "ADDRESS", guid, new Dictionary<string, object> { { "COMPNAME", "New" } }, "Importer");

            var record = CasGwHelper.GetRecord(_Ticket, "SELECT COMPNAME, UPDATEUSER FROM ADDRESS WHERE GGUID = " + ValueConverter.ToSqlString(guid));
            Assert.Equal("New", record["COMPNAME"]);
            Assert.Equal("Importer", record["UPDATEUSER"]);
            Assert.Throws<CasGwException>(() => CasGwHelper.UpdateRecord(_Ticket, "ADDRESS", new byte[16], new Dictionary<string, object> { { "COMPNAME", "x" } }, null));
        }

        [Fact]
        public void RecordGuidsStopAtMaxRecords()
        {
            var guids = new[] { InsertAddress("A", 1), InsertAddress("B", 2), InsertAddress("C", 3) };

            // Sorted by COMPNAME, A and B come first. A limit of 2 stops after two GUIDs, while 0
            // means no limit, which gives all 3.
            Assert.Equal(guids.Take(2), CasGwHelper.GetRecordGuids(_Ticket, "SELECT GGUID FROM ADDRESS ORDER BY COMPNAME", 2));
            Assert.Equal(3, CasGwHelper.GetRecordGuids(_Ticket, "SELECT GGUID FROM ADDRESS", 0).Count);
        }

        [Fact]
        public void QueryDataFillsTypedColumns()
        {
            var guid = InsertAddress("Acme", 5);
            var created = new DateTime(2024, 3, 5, 14, 7, 9);
            // CREATED is set by an update, so the query below can match it through the timestamp
            // literal that ToSqlString writes.
            CasGwHelper.UpdateRecord(_Ticket, "ADDRESS", guid, new Dictionary<string, object> { { "CREATED", created } }, null);

            var table = CasGwHelper.QueryData(_Ticket, "SELECT GGUID, COMPNAME, EMPLOYEES, CREATED FROM ADDRESS WHERE CREATED = " + ValueConverter.ToSqlString(created));
            // The column types come from the reader: GUID bytes, text, Int64 and DateTime, in
            // query order.
            Assert.Equal(new[] { typeof(byte[]), typeof(string), typeof(long), typeof(DateTime) }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.DataType));
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal(guid, table.Rows[0]["GGUID"]);
            Assert.Equal("Acme", table.Rows[0]["COMPNAME"]);
            Assert.Equal(created, table.Rows[0]["CREATED"]);
        }

        [Fact]
        public void LinkedRecordsAreStored()
        {
            var left = InsertAddress("Left", 1);
            var right = InsertAddress("Right", 2);
            CasGwHelper.LinkRecords(_Ticket, "ADDRESS", left, "ADDRESS", right, "Partner");

            var table = CasGwHelper.QueryData(_Ticket, "SELECT GUIDRIGHT, ATTRIBUTE FROM LINKS WHERE GUIDLEFT = " + ValueConverter.ToSqlString(left));
            Assert.Equal(right, table.Rows[0]["GUIDRIGHT"]);
            Assert.Equal("Partner", table.Rows[0]["ATTRIBUTE"]);
        }

        [Fact]
        public void OwnerOfInsertedRecordIsSessionUser()
        {
            var guid = InsertAddress("Owned", 1);
            var owners = (object[])CasGwHelper.GetOwnerArrayOfRecord(_Ticket, "ADDRESS", guid);
            // AddNew records exactly one owner, the session user's GUID, so the owner list has one
            // entry.
            Assert.Equal(new object[] { ValueConverter.HexStrToByteArray("0x00000000000000000000000000000101") }, owners);
        }

        [Fact]
        public void UsersAreListedWithGuids()
        {
            var dictionary = new Dictionary<string, byte[]>();
            CasGwHelper.GetUserGuidDictionary(_Ticket, dictionary);
            // The test expects exactly these three names in this order. The group Sales, which the
            // cache below does find, is not in the dictionary.
            Assert.Equal(new[] { "Alle (öffentlich)", "Admin", "Robert" }, dictionary.Keys);

            var cache = new CasGwUserCache(_Ticket);
            // The cache matches names without regard to case, also finds groups (Sales has type
            // GU) and gives null for an unknown name.
            Assert.Equal(dictionary["Robert"], cache.FindEntryByName("robert").UserGuid);
            Assert.Equal("GU", cache.FindEntryByName("Sales").UserType);
            Assert.Null(cache.FindEntryByName("nobody"));
        }

        [Fact]
        public void RollbackDropsAndCommitKeepsRow()
        {
            // Rollback runs first and commit second. The commit pass must then see exactly one
            // row, which also shows the rolled-back row is gone.
            foreach (var commit in new[] { false, true })
            {
                var transaction = (IGWDataService7)CasGwHelper.BeginTransaction(_Ticket);
                // The query returns no rows. It only sets the table that AddNew inserts into.
                transaction.Open("SELECT * FROM ADDRESS WHERE 1 = 2", true);
                transaction.AddNew(new[] { "COMPNAME" }, new object[] { "In transaction" });
                if (commit)
                    CasGwHelper.CommitTransaction(transaction);
                else
                    CasGwHelper.RollbackTransaction(transaction);

                // The count is read through a separate QueryData call after the transaction has
                // ended.
                var rows = CasGwHelper.QueryData(_Ticket, "SELECT * FROM ADDRESS WHERE COMPNAME = 'In transaction'").Rows.Count;
                Assert.Equal(commit ? 1 : 0, rows);
            }
        }
    }
}
