/*
 * Static helpers that create gWServices COM objects and run session, record, document, link and
 * transaction calls through them. LoginCasGw returns a session ticket, and most other methods take
 * it as input. They read the host name from the ticket, create a fresh service on that host and
 * set the ticket on it. The only shared state is the set of class ids. A transaction works only if
 * the same object returned by BeginTransaction is later passed to CommitTransaction or
 * RollbackTransaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using gWServices_dotnet;

namespace belrovio.CoreLibrary
{
    public class CasGwHelper
    {
        /// <summary>
        /// COM class ids passed to CreateServerOnHost; each Create* method uses exactly one of
        /// them.
        /// </summary>
        private static readonly Guid CLASS_UserService = new Guid("{0F24863E-27D8-41C5-AF52-4D5A44B33C99}");
        private static readonly Guid CLASS_CentralService = new Guid("{89F2DD31-0005-4EC2-8364-28DA2C5C18D1}");
        private static readonly Guid CLASS_DataService = new Guid("{5E74F105-F6C3-40F6-AAF4-874B5BD8309F}");
        private static readonly Guid CLASS_BusinessServices = new Guid("{9E0D2CC4-FE29-489C-9E57-EF104359D2FC}");
        private static readonly Guid CLASS_GSAxSession = new Guid("{D2C22352-7300-11D1-B18F-00A0C9421278}");

        /// <summary>
        /// Writes two uppercase hex digits per byte after a "0x" prefix. For example, {0x1F, 0xA0}
        /// sizes the array as (2+1)*2 = 6 and gives "0x1FA0", since 31 / 16 = 1 gives '1' and 31 %
        /// 16 = 15 gives 'F'. An empty array gives "0x".
        /// </summary>
        public static string ByteArrayToHexStr(byte[] data)
        {
            if (data == null) return null;
            const string digits = "0123456789ABCDEF";
            int srcLength = data.Length;

            char[] retChars = new char[(srcLength + 1) * 2];   // '0' 'x' dst[0]' dst[1] ...
            int j = 2;
            int k = 0;

            retChars[0] = '0';
            retChars[1] = 'x';

            while (k < srcLength)
            {
                int v = data[k++];

                // The high nibble comes first, so the digit order follows the byte order.
                retChars[j++] = digits[v / 16];
                retChars[j++] = digits[v % 16];
            }

            /* Return the array of Unicode characters */
            return new string(retChars, 0, retChars.Length);
        }

        /// <summary>
        /// Reverses ByteArrayToHexStr and accepts the string with or without a lowercase "0x"
        /// prefix. For example, "0x1FA0" gives i = 2 and l = 4, and converts "1F" to 31 and "A0" to
        /// 160.
        /// </summary>
        public static byte[] HexStrToByteArray(String hexStr)
        {
            if (hexStr == null) return null;
            bool startsWith0x = hexStr.StartsWith("0x");
            int i = 0;
            if (startsWith0x) i = 2;

            int l = hexStr.Length - i;

            // The length is checked after the prefix is skipped, so "0x1" is rejected while "0x"
            // gives an empty array.
            if (l % 2 == 1) throw new ArgumentException("Hex string cannot have an odd number of characters.");
            byte[] b = new byte[l / 2];

            for (int j = 0; j < l; j += 2)
            {
                // A character that is not a hex digit makes Convert.ToByte throw FormatException.
                b[j / 2] = Convert.ToByte(hexStr.Substring(j + i, 2), 16);
            }

            return b;
        }

        internal static object CreateServerOnHost(Guid clsid, string hostName)
        {
            // A null or empty host means the local machine.
            if (String.IsNullOrEmpty(hostName)) hostName = Environment.MachineName;

            // Because throwOnError is true, a class id that cannot be resolved throws here instead
            // of returning null.
            Type type = Type.GetTypeFromCLSID(clsid, hostName, true);

            // Where there is no COM registry, a loaded class carrying the class id in its Guid
            // serves in place of the registered server.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).First(t => t.IsClass && t.IsDefined(typeof(GuidAttribute), false) && t.GUID == clsid);
            // Every call creates a new instance, so service objects are never shared between
            // helper calls.
            return Activator.CreateInstance(type);
        }

        private static string ExtractHostnameFromSessionTicket(string sessionTicket)
        {
            // Null or empty tickets are rejected before parsing.
            if (String.IsNullOrEmpty(sessionTicket)) throw new CasGwException("Empty session ticket provided.");

            // The host is taken before the last '@', so a ticket "srv@00001234" yields "srv"; a
            // ticket starting with '@' yields an empty host, which then means the local machine.
            var idx = sessionTicket.LastIndexOf("@");
            // A ticket with no '@' at all is rejected.
            if (idx < 0) throw new CasGwException($"Invalid session ticket '{sessionTicket}'.");
            return sessionTicket.Substring(0, idx);
        }

        public static IGWUserService7 CreateUserServiceOnHost(string hostName)
        {
            return (IGWUserService7)CreateServerOnHost(CLASS_UserService, hostName);
        }

        public static IGWCentralService7 CreateCentralServiceOnHost(string hostName)
        {
            return (IGWCentralService7)CreateServerOnHost(CLASS_CentralService, hostName);
        }

        /// <summary>
        /// The ticket both picks the host and is set on the new service, so later calls on that
        /// service run in that user's session.
        /// </summary>
        public static IGWDataService7 CreateDataService(string sessionTicket)
        {
            var hostName = ExtractHostnameFromSessionTicket(sessionTicket);
            var service = (IGWDataService7)CreateServerOnHost(CLASS_DataService, hostName);
            service.SessionTicket = sessionTicket;
            return service;
        }

        public static IGWBusinessServices7 CreateBusinessService(string sessionTicket)
        {
            var hostName = ExtractHostnameFromSessionTicket(sessionTicket);
            var service = (IGWBusinessServices7)CreateServerOnHost(CLASS_BusinessServices, hostName);
            service.SessionTicket = sessionTicket;
            return service;
        }

        /// <summary>
        /// Expects the UserSessionID array laid out as described below; index 1 holds the ticket
        /// used to find the host.
        /// </summary>
        public static IGSAxSession CreateSessionService(object userSessionId)
        {
            if (!(userSessionId is object[])) throw new CasGwException("Invalid UserSessionId");
            var arr = (object[])userSessionId;

            var sessionTicket = arr[1].ToString();
            var host = ExtractHostnameFromSessionTicket(sessionTicket);
            // The "as" cast yields null when the created object lacks IGSAxSession, which is
            // turned into a CasGwException here.
            var session = CreateServerOnHost(CLASS_GSAxSession, host) as IGSAxSession;
            if (session == null) throw new CasGwException("Failed to create GSAxSession instance.");

            session.UserSessionID = userSessionId;
            return session;
        }

        /*
         *      UserSessionID   Variant binary data which is generated during login process and is unique to a specific session.
         *          The UserSessionID consists of the following values returned as a formatted safearray:
         *          Index (0)   UserName String
         *          Index (1)   UserTicket String   The structure of the UserTicket is "server name"@"zero-padded 8-digit random number"
         *          Index (2)   UserGUID    Binary data
         *          Index (3)   SystemMinAccessLevel    Decimal
         *          Index (4)   3   Event Types, String (comma-delimited)
         *          Index (5)   1   GoupIndexes, Long
         *          Index (6)   1   GroupNames, Safearray of String
         *          Index (7)   1   GroupGuids, Safearray of binary data
         */

        /// <summary>
        /// Creates a string that is passed to the WorldClient's Login() method.
        /// </summary>
        /// <returns></returns>
        public static string GetSessionContext(string loginSource)
        {
            // Reads name and file version from the assembly that called this method, not
            // necessarily from this library.
            var asm = Assembly.GetCallingAssembly();

            string vers = "Unknown";

            var infoObj = Attribute.GetCustomAttribute(asm, typeof(AssemblyFileVersionAttribute), true) as AssemblyFileVersionAttribute;
            // Falls back to "Unknown" when the assembly has no file-version attribute.
            if (infoObj != null) vers = infoObj.Version;

            var asmName = Path.GetFileName(asm.Location);

            // Builds semicolon-separated key=value pairs, with the module given as loginSource and
            // the assembly file name joined by '-'.
            return $"ProductID=;Module={loginSource + "-" + asmName};ClientComputer={Environment.MachineName}" +
                $";ThreadID=managed:{Thread.CurrentThread.ManagedThreadId}" +
                $";Version={vers}";
        }

        /// <summary>
        /// Logs the user in and provides the SessionTicket on success or null on failure.
        /// </summary>
        /// <param name="userName">The LoginName of the user or "" (empty) for the current Windows' user.</param>
        /// <param name="password">The user's password</param>
        /// <param name="serverName">The server to login at or null for the local machine.</param>
        /// <param name="database"></param>
        /// <returns></returns>
        public static bool LoginCasGw(string userName, string password, string serverName, string database, out string sessionTicket)
        {
            // Any failure, including service creation, is logged and reported as false with a null
            // ticket, so callers must check the return value.
            try
            {
                // create UserService object
                var userService = CreateUserServiceOnHost(serverName);

                // login gW
                var context = GetSessionContext("belrovio.DocumentImporter");
                sessionTicket = userService.LoginUser2(userName, password, context, database);
                Trace.Debug(string.Format("LoginCasGw({0}, {1}, {2}, {3})", userName, serverName, database, String.IsNullOrEmpty(sessionTicket) ? "<none>" : "***"));

                // An empty ticket from LoginUser2 gives false but leaves sessionTicket as the
                // empty string rather than null.
                return !String.IsNullOrEmpty(sessionTicket);
            }
            catch (Exception ex)
            {
                Trace.Error("Exception in LoginCasGw: " + ex.Message, ex);
                sessionTicket = null;
                return false;
            }
        }

        /// <summary>
        /// Closes the gW session.
        /// </summary>
        /// <param name="sessionTicket">The SessionTicket of the gW user to logout.</param>
        public static void LogoutCasGw(string sessionTicket)
        {
            Trace.Debug(string.Format("LogoutCasGw({0})", String.IsNullOrEmpty(sessionTicket) ? "<none>" : "***"));

            // Throws for a null or empty ticket, or one without '@'.
            var serverName = ExtractHostnameFromSessionTicket(sessionTicket);

            // Unlike the other helpers, a ticket starting with '@' is refused here instead of
            // falling back to the local machine.
            if (String.IsNullOrEmpty(serverName)) throw new CasGwException("Cannot extract hostname from SessionTicket.");

            var userService = CreateUserServiceOnHost(serverName);
            userService.LogOffUser(sessionTicket);
        }

        /// <summary>
        /// Like LoginCasGw, reports failure as false with a null output instead of throwing.
        /// </summary>
        public static bool GetConnectedDatabases(string serverName, out string databases)
        {
            try
            {
                // create CentralService object
                var centralService = CreateCentralServiceOnHost(serverName);
                databases = centralService.Databases;
                return true;
            }
            catch (Exception ex)
            {
                Trace.Error("Exception in GetConnectedDatabases: " + ex.Message, ex);
                databases = null;
                return false;
            }

        }

        // adds a new record to a table and returns the GGUID on success or null on failure
        public static byte[] InsertRecord(string sessionTicket, string tableName, Dictionary<string, object> fieldValues, string journalUser)
        {
            Trace.Debug(string.Format("InsertRecord({0})", tableName));
            var dataService = CreateDataService(sessionTicket);
            // The journal user is set only when given; otherwise the service keeps its own
            // setting.
            if (!String.IsNullOrEmpty(journalUser)) dataService.JournalUserName = journalUser;

            // The condition 1 = 2 matches no rows, so Open only loads the table structure that
            // AddNew needs.
            dataService.Open("SELECT * FROM " + tableName + " WHERE 1 = 2", true);
            // The GUID is read before AddNew and is what the method returns.
            byte[] guid = (byte[])dataService.GetAddnewGUID();

            // Keys and Values of one unchanged Dictionary enumerate in the same order, so
            // fieldsArr[i] pairs with fieldValArr[i].
            var fieldsArr = fieldValues.Keys.ToArray();
            var fieldValArr = fieldValues.Values.ToArray();

            dataService.AddNew(fieldsArr, fieldValArr);
            return guid;
        }

        // adds a file to the archive and returns the filename
        public static string AddFile(string sessionTicket, string filePath)
        {
            Trace.Debug(string.Format("AddFile({0})", filePath));

            // The archive gets a generated name that keeps only the source file's extension, and
            // the caller receives that name instead of the original path.
            var fileName = CreateNewArchiveFileName(Path.GetExtension(filePath));
            // The whole file is read into memory before the service is created.
            var fileData = File.ReadAllBytes(filePath);

            var docService = CreateBusinessService(sessionTicket);
            docService.TeamFilter = "CASLoggedInUser,CASExternalAccess:0,CASPublicRecords";
            docService.Documents.AddFile(fileName, fileData, false);
            return fileName;
        }

        public static bool AddDocumentVersion(string sessionTicket, byte[] documentGuid, string filePath, string versionComment, string journalUser)
        {
            object fileBuffer = null;
            var docService = CreateBusinessService(sessionTicket);
            docService.TeamFilter = "CASLoggedInUser,CASExternalAccess:0,CASPublicRecords";
            object fileBlob = File.ReadAllBytes(filePath);
            // The file is read before the document is checked out, so an unreadable file leaves no
            // checkout behind; the copy returned in fileBuffer is not used afterwards.
            docService.Documents.CheckOutFile(documentGuid, ref fileBuffer);

            var archiveAccessMode = "aaAPI";
            var fileName = Path.GetFileName(filePath);
            // Passes true together with the version comment where UpdateDocument passes false and
            // null; otherwise the two methods run the same steps.
            return docService.Documents.CheckInFileEx2(documentGuid, ref archiveAccessMode, fileBlob, false, true, versionComment,
                ref fileName);
        }

        public static bool UpdateDocument(string sessionTicket, byte[] documentGuid, string filePath)
        {
            object fileBuffer = null;
            var docService = CreateBusinessService(sessionTicket);
            docService.TeamFilter = "CASLoggedInUser,CASExternalAccess:0,CASPublicRecords";
            object fileBlob = File.ReadAllBytes(filePath);
            // As in AddDocumentVersion, the file is read before the checkout.
            docService.Documents.CheckOutFile(documentGuid, ref fileBuffer);

            var archiveAccessMode = "aaAPI";
            // Only the file name without its directory is passed, by ref, as the call requires.
            var fileName = Path.GetFileName(filePath);
            return docService.Documents.CheckInFileEx2(documentGuid, ref archiveAccessMode, fileBlob, false, false, null,
                ref fileName);
        }

        public static void UpdateRecord(string sessionTicket, string tableName, byte[] recordId, Dictionary<string, object> fieldValues, string journalUser)
        {
            var dataService = CreateDataService(sessionTicket);
            dataService.TeamFilter = "CASLoggedInUser,CASExternalAccess:0,CASPublicRecords";
            if (!String.IsNullOrEmpty(journalUser)) dataService.JournalUserName = journalUser;

            // query for the record
            string queryStr = $"SELECT * FROM {tableName} WHERE GGUID = {ValueConverter.ByteArrayToHexStr(recordId)}";
            // Selects the single row whose GGUID equals the id rendered as a hex literal.
            dataService.Open(queryStr, true);
            if (!dataService.Empty())
            {
                // Positions are 1-based, so 1 selects the first row, and Update changes the
                // current row.
                dataService.AbsolutePosition = 1;

                var fieldsArr = fieldValues.Keys.ToArray();
                var fieldValArr = fieldValues.Values.ToArray();
                dataService.Update(fieldsArr, fieldValArr);
            }
            else
            {
                // A missing record is an error here, whereas GetRecord returns null in the same
                // case.
                throw new CasGwException("Failed to select record " + ValueConverter.ByteArrayToHexStr(recordId));
            }
        }

        /// <summary>
        /// Creates a new unique file name.
        /// </summary>
        /// <param name="extension">The extension of the file (e.g., '.txt')</param>
        /// <returns>a new file name</returns>
        public static string CreateNewArchiveFileName(string extension)
        {
            // A GUID has 16 bytes, which yields "0x" plus 32 hex digits. With ".txt" the name is 3
            // + 34 + 4 = 41 characters long.
            return "gW~" + ByteArrayToHexStr(Guid.NewGuid().ToByteArray()) + extension;
        }

        /// <summary>
        /// Returns the list of GGUIDs for the records matching the specified query.
        /// </summary>
        /// <param name="queryStr">The query string.</param>
        /// <param name="sessionTicket"></param>
        /// <param name="maxRecords">The maximum number of records to be returned. Can be used to obtain a 'TOP Records' query.</param>
        /// <returns></returns>
        public static List<byte[]> GetRecordGuids(string sessionTicket, string queryStr, int maxRecords)
        {
            List<byte[]> guids = new List<byte[]>();
            var dataService = CreateDataService(sessionTicket);
            dataService.TeamFilter = "CASLoggedInUser,CASExternalAccess:0,CASPublicRecords";
            // Set before Open so it limits the rows fetched.
            dataService.MaxRecords = maxRecords;
            dataService.Open(queryStr, true);
            if (!dataService.Empty())
            {
                // Walks positions 1 through RecordCount and collects each row's GGUID. No match
                // gives an empty list, not null.
                for (int i = 1; i <= dataService.RecordCount; i++)
                {
                    dataService.AbsolutePosition = i;
                    guids.Add((byte[])dataService["GGUID"]);
                }
            }

            Trace.Debug(string.Format("GetRecordGuids({0}, {1} records returned)", queryStr, guids.Count));
            return guids;
        }

        public static Dictionary<string, object> GetRecord(string sessionTicket, string queryStr)
        {
            Trace.Debug(string.Format("GetRecord({0})", queryStr));
            var result = new Dictionary<string, object>();

            var dataService = CreateDataService(sessionTicket);
            dataService.TeamFilter = "CASLoggedInUser,CASExternalAccess:0,CASPublicRecords";
            // Only the first row is read, even when the query matches several.
            dataService.Open(queryStr, true);
            if (!dataService.Empty())
            {
                dataService.AbsolutePosition = 1;
                // Field indexes are 0-based, while row positions are 1-based. A repeated field
                // name makes Dictionary.Add throw.
                for (var i = 0; i < dataService.FieldCount; i++)
                {
                    var fName = dataService.get_FieldInfo(i).FieldName;
                    result.Add(fName, dataService[fName]);
                }
            }
            else
            {
                Trace.Debug("GetRecord -> Datensatz nicht gefunden.");
                // Returns null when there is no match.
                return null;
            }

            return result;
        }

        public static DataTable QueryData(string sessionTicket, string queryStr)
        {
            Trace.Debug(string.Format("QueryData({0})", queryStr));
            var fieldInfoList = new CasGwFieldInfoList();
            var tableSchema = new DataTable();
            var ds = CreateDataService(sessionTicket);
            ds.TeamFilter = "CASLoggedInUser,CASExternalAccess:0,CASPublicRecords";
            // Open returns the field metadata array that defines the table's columns and their
            // .NET types.
            object[,] fieldsArray = (object[,])ds.Open(queryStr, true);

            if (fieldsArray != null)
                fieldInfoList.SetupList(fieldsArray);

            // When Open returns no metadata, the table has no columns and no rows are read.
            foreach (var fieldInfo in fieldInfoList)
            {
                tableSchema.Columns.Add(fieldInfo.FieldName, fieldInfo.DataType);
            }

            if (!ds.Empty() && fieldsArray != null)
            {
                for (int i = 1; i <= ds.RecordCount; i++)
                {
                    var row = tableSchema.NewRow();
                    ds.AbsolutePosition = i;
                    // RowCollect supplies the current row's values in column order, and they must
                    // fit the column types set above.
                    row.ItemArray = (object[])ds.RowCollect;
                    tableSchema.Rows.Add(row);
                }
            }
            else
            {
                Trace.Debug("GetRecord -> Datensatz nicht gefunden.");
            }

            return tableSchema;
        }

        public static void LinkRecords(string sessionTicket, string tableNameLeft, byte[] guidLeft, string tableNameRight, byte[] guidRight, string linkAttribute, string journalUser = null)
        {
            // Null GUIDs turn into null hex strings, which string.Format prints as empty.
            Trace.Debug(string.Format("LinkRecords({0}, {1}, {2}, {3}, {4})", tableNameLeft, ByteArrayToHexStr(guidLeft), tableNameRight, ByteArrayToHexStr(guidRight), linkAttribute));

            var service = CreateDataService(sessionTicket);
            if (!String.IsNullOrEmpty(journalUser)) service.JournalUserName = journalUser;
            // The link uses only the service's own session.
            service.RelationManager.AddLink(tableNameLeft, tableNameRight, guidLeft, guidRight, linkAttribute, "", 0);
        }

        public static object GetOwnerArrayOfRecord(string sessionTicket, string tableName, byte[] recordGuid)
        {
            var dataService = CreateDataService(sessionTicket);
            return dataService.GetOwnerRelationArray(tableName, recordGuid);
        }

        /// <summary>
        /// Fills the caller's dictionary instead of returning a new one. Add throws if a name is
        /// already present, including a user named like the fixed first entry.
        /// </summary>
        public static void GetUserGuidDictionary(string sessionTicket, Dictionary<string, byte[]> dictionary)
        {
            // This entry with a 16-byte array is added before any user rows.
            dictionary.Add("Alle (öffentlich)", new byte[16]);

            // Only rows with USERTYPE 'U' are read.
            var queryStr = "SELECT GGUID, USERNAME FROM SYSUSER WHERE USERTYPE = 'U'";

            var dataService = CreateDataService(sessionTicket);
            dataService.Open(queryStr, true);
            if (!dataService.Empty())
            {
                for (int i = 1; i <= dataService.RecordCount; i++)
                {
                    dataService.AbsolutePosition = i;
                    dictionary.Add(Convert.ToString(dataService["USERNAME"]), (byte[])dataService["GGUID"]);
                }
            }
        }

        /// <summary>
        /// Turns the ticket into a UserSessionID through the user service on the ticket's host,
        /// then asks a session object built from it for the next number under "Standard".
        /// </summary>
        public static string GenerateNewNumber(string sessionTicket, string tableName, string fieldName)
        {
            var service = CreateUserServiceOnHost(ExtractHostnameFromSessionTicket(sessionTicket));
            var userSessionId = service.GetUserSessionIDByTicket2(sessionTicket);
            var sessionService = CreateSessionService(userSessionId);
            return sessionService.GetNewNumber(tableName, fieldName, "Standard");
        }

        /// <summary>
        /// The returned object is the data service that holds the open transaction, and it must
        /// later go to CommitTransaction or RollbackTransaction.
        /// </summary>
        public static object BeginTransaction(string sessionTicket)
        {
            var service = CreateDataService(sessionTicket);
            service.BeginTrans();
            return service;
        }

        public static void CommitTransaction(object transactionObject)
        {
            // Any other object makes this cast throw InvalidCastException.
            var service = (IGWDataService7)transactionObject;
            service.CommitTrans();
        }

        public static void RollbackTransaction(object transactionObject)
        {
            var service = (IGWDataService7)transactionObject;
            service.RollbackTrans();
        }
    }
}
