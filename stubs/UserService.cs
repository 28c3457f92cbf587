using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using gWServices_dotnet;

namespace CrmServerStandIn
{
    /// <summary>
    /// Stand-in of the server's user service: logs users in and out.
    /// </summary>
    [Guid("0F24863E-27D8-41C5-AF52-4D5A44B33C99")]
    public class UserService : IGWUserService7
    {
        public string LoginUser2(string UserName, string Password, string Context, string Database)
        {
            return CrmServer.Login(UserName, Database);
        }

        public void LogOffUser(string SessionTicket)
        {
            CrmServer.Logout(SessionTicket);
        }

        /// <summary>
        /// The user session id: user name, ticket, user GUID, then plain values for the access
        /// level, event types, group indexes, group names and group GUIDs.
        /// </summary>
        public object GetUserSessionIDByTicket2(string SessionTicket)
        {
            var session = CrmServer.GetSession(SessionTicket);
            return new object[] { session.UserName, SessionTicket, session.UserGuid, 0m, "", 0, new string[0], new object[0] };
        }
    }

    /// <summary>
    /// Stand-in of the server's central service: lists the databases.
    /// </summary>
    [Guid("89F2DD31-0005-4EC2-8364-28DA2C5C18D1")]
    public class CentralService : IGWCentralService7
    {
        public string Databases
        {
            get { return string.Join(";", Directory.GetFiles(CrmServer.Folder, "*.db").Select(Path.GetFileNameWithoutExtension)); }
        }
    }
}
