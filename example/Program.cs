/*
 * Creates a fresh DEMO database in a temporary folder, logs in as Admin, inserts one ADDRESS
 * record and prints each column of that record, read back by its GGUID. It then logs out. The
 * ticket from the login is passed to every later call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using belrovio.CoreLibrary;
using CrmServerStandIn;

namespace Example
{
    /// <summary>
    /// Logs in to the server stand-in, inserts an address, reads it back and logs out.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // CreateDatabase deletes any earlier DEMO.db in that folder first, so each run starts
            // from the schema alone.
            CrmServer.CreateDatabase(Path.Combine(Path.GetTempPath(), "corelibrary-example"), "DEMO");

            string ticket;
            // The password is empty. An unknown user or database gives false here and no usable
            // ticket, so nothing below may run.
            if (!CasGwHelper.LoginCasGw("Admin", "", null, "DEMO", out ticket))
            {
                Console.WriteLine("Login failed.");
                return;
            }

            var values = new Dictionary<string, object> { { "COMPNAME", "Example Ltd" }, { "TOWN", "Berlin" }, { "EMPLOYEES", 42 } };
            var guid = CasGwHelper.InsertRecord(ticket, "ADDRESS", values, null);

            // ToSqlString writes the GUID bytes into the SQL as a hex literal (bytes 10 and 11
            // would give 0x0A0B), so no quoting is needed.
            var table = CasGwHelper.QueryData(ticket, "SELECT GGUID, COMPNAME, TOWN, EMPLOYEES, INSERTUSER FROM ADDRESS WHERE GGUID = " + ValueConverter.ToSqlString(guid));
            foreach (DataRow row in table.Rows)
                foreach (DataColumn column in table.Columns)
                    Console.WriteLine("{0} = {1}", column.ColumnName, ValueConverter.ObjectToString(row[column]));

            CasGwHelper.LogoutCasGw(ticket);
        }
    }
}
