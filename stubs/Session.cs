using System;
using System.Runtime.InteropServices;
using Genesis;
using gWServices_dotnet;

namespace CrmServerStandIn
{
    /// <summary>
    /// Stand-in of the server's session object: draws numbers from counters kept per table, field
    /// and range.
    /// </summary>
    [Guid("D2C22352-7300-11D1-B18F-00A0C9421278")]
    public class Session : SessionService, IGSAxSession
    {
        private object _UserSessionID;

        /// <summary>
        /// The array from GetUserSessionIDByTicket2, whose element 1 is the ticket.
        /// </summary>
        public object UserSessionID
        {
            get { return _UserSessionID; }
            set
            {
                SessionTicket = (string)((object[])value)[1];
                _UserSessionID = value;
            }
        }

        public string GetNewNumber(string TableName, string FieldName, string Range)
        {
            CrmServer.Execute(_Connection, "INSERT OR IGNORE INTO NUMBERS VALUES (@p0, @p1, @p2, 0)", TableName, FieldName, Range);
            CrmServer.Execute(_Connection, "UPDATE NUMBERS SET LASTNUMBER = LASTNUMBER + 1 WHERE TABLENAME = @p0 AND FIELDNAME = @p1 AND RANGE = @p2", TableName, FieldName, Range);
            return Convert.ToString(CrmServer.Scalar(_Connection, "SELECT LASTNUMBER FROM NUMBERS WHERE TABLENAME = @p0 AND FIELDNAME = @p1 AND RANGE = @p2", TableName, FieldName, Range));
        }
    }

    /// <summary>
    /// Stand-in of the workstation client: logs in with "name\r\n\r\ndatabase" as the user service
    /// does, or takes over the session it logged in last while that lasts, and logs out when its
    /// view closes.
    /// </summary>
    [Guid("A570B7B4-1BE7-11D2-8B5C-00104B492AE3")]
    public class WorkstationClient : TWCAxSession
    {
        private static string _ActiveTicket = "";
        private string _Ticket = "";

        public void ExternalLogin(bool UseActiveSession, string UserEntry, string Password, string ServerName, bool Option2)
        {
            if (!UseActiveSession || !CrmServer.IsLoggedIn(_ActiveTicket))
            {
                var entry = UserEntry.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None);
                _ActiveTicket = CrmServer.Login(entry[0], entry.Length > 1 ? entry[1] : null);
            }
            _Ticket = _ActiveTicket;
        }

        public bool LoggedOn
        {
            get { return !String.IsNullOrEmpty(_Ticket); }
        }

        public string GetUserSessionTicket()
        {
            return _Ticket;
        }

        public void GetUserSessionInfo(ref string UserName, ref object UserSessionID)
        {
            UserSessionID = new UserService().GetUserSessionIDByTicket2(_Ticket);
            UserName = (string)((object[])UserSessionID)[0];
        }

        public void NotifyViewClose(object View)
        {
            CrmServer.Logout(_Ticket);
            _Ticket = "";
        }
    }
}
