// The server's type library, which holds the interface Guids and DispIds of these types, is not
// at hand, so they are declared as plain interfaces without ids rather than with invented ones.
namespace gWServices_dotnet
{
    public interface IGWUserService7
    {
        string LoginUser2(string UserName, string Password, string Context, string Database);
        void LogOffUser(string SessionTicket);
        object GetUserSessionIDByTicket2(string SessionTicket);
    }

    public interface IGSAxSession
    {
        object UserSessionID { get; set; }
        string GetNewNumber(string TableName, string FieldName, string Range);
    }

    public interface IRelationManager4
    {
        void AddLink(string TableNameLeft, string TableNameRight, object GUIDLeft, object GUIDRight, string Attribute, string Text, int Value);
    }
}

namespace Genesis
{
    public interface TWCAxSession
    {
        void ExternalLogin(bool UseActiveSession, string UserEntry, string Password, string ServerName, bool Option2);
        bool LoggedOn { get; }
        string GetUserSessionTicket();
        void GetUserSessionInfo(ref string UserName, ref object UserSessionID);
        void NotifyViewClose(object View);
    }
}
