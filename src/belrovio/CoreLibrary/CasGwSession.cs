using System;
using Genesis;

namespace belrovio.CoreLibrary
{
    /// <summary>
    /// Manages the current gWServices session.
    /// </summary>
    /// <remarks>To ensure a proper Logout the instance of this class should be used inside a using() block.</remarks>
    public class CasGwSession : IDisposable
    {
        // proper .Logout is ensured by using a 'using' block.
        private TWCAxSession _Session;
        private String _SessionTicket;
        private Object _UserSessionId;
        private String _UserName;

        public bool LoggedOn { get; private set; }

        /// <summary>
        /// Logs in immediately; check LoggedOn afterwards, as a failed login does not throw.
        /// </summary>
        public CasGwSession(string serverName, string database, string userName, string password, bool useActiveSession)
        {
            LoggedOn = false;
            LoginUser(serverName, database, userName, password, useActiveSession);
        }

        private void LoginUser(string serverName, string database, string userName, string password, bool useActiveSession)
        {
            // create WorldClient object
            const string workClClsId = "A570B7B4-1BE7-11D2-8B5C-00104B492AE3";
            _Session = (TWCAxSession)CasGwHelper.CreateServerOnHost(new Guid(workClClsId), null);

            // Name and database are joined by two CR/LF pairs into one login entry.
            var userEntry = userName + "\r\n\r\n" + database;

            // login worldclient
            _Session.ExternalLogin(useActiveSession, userEntry, password, serverName, true);

            // On failure the ticket, user name and id stay null and LoggedOn stays false, with no
            // exception.
            if (_Session.LoggedOn)
            {
                _SessionTicket = _Session.GetUserSessionTicket();
                _Session.GetUserSessionInfo(ref _UserName, ref _UserSessionId);
                LoggedOn = _Session.LoggedOn;
            }
        }

        /// <summary>
        /// Safe to call more than once, since the session is nulled after the first call.
        /// </summary>
        private void Logout()
        {
            LoggedOn = false;

            if (_Session != null)
            {
                _Session.NotifyViewClose(null);
            }

            _Session = null;
            _SessionTicket = null;
            _UserName = null;
            _UserSessionId = null;
        }

        /// <summary>
        /// Returns the SessionTicket for this session.
        /// </summary>
        public string SessionTicket { get { return _SessionTicket; } }

        public string UserName { get { return _UserName; } }

        public void Dispose()
        {
            Logout();
        }
    }
}
