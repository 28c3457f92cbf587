using System;
using System.Runtime.InteropServices;
using gWServices_dotnet;

namespace CrmServerStandIn
{
    /// <summary>
    /// Stand-in of the server's business services; its documents service is the service itself,
    /// keeping each archived file's versions in the ARCHIVE table.
    /// </summary>
    [Guid("9E0D2CC4-FE29-489C-9E57-EF104359D2FC")]
    public class BusinessServices : SessionService, IGWBusinessServices7, IDocuments3
    {
        public object TeamFilter { get; set; }

        public IDocuments3 Documents
        {
            get { return this; }
        }

        /// <summary>
        /// Stores the bytes under the name as version 1.
        /// </summary>
        public bool AddFile(string FileName, object FileBuffer, bool KeepCheckedOut)
        {
            CrmServer.Execute(_Connection, "INSERT INTO ARCHIVE (FILENAME, VERSION, FILEDATA, CHECKEDOUT) VALUES (@p0, 1, @p1, @p2)", FileName, FileBuffer, KeepCheckedOut ? 1 : 0);
            return true;
        }

        /// <summary>
        /// Gives the newest version of the document's file and marks the file checked out.
        /// </summary>
        public void CheckOutFile(object GUID, ref object FileBuffer)
        {
            var fileName = ArchiveFileName(GUID);
            FileBuffer = CrmServer.Scalar(_Connection, "SELECT FILEDATA FROM ARCHIVE WHERE FILENAME = @p0 ORDER BY VERSION DESC", fileName);
            CrmServer.Execute(_Connection, "UPDATE ARCHIVE SET CHECKEDOUT = 1 WHERE FILENAME = @p0", fileName);
        }

        /// <summary>
        /// Adds a version with the comment (VersionNow) or replaces the newest version's bytes;
        /// false when the file is not checked out.
        /// </summary>
        public bool CheckInFileEx2(object GUID, ref string ArchiveAccessMode, object FileBuffer, bool KeepCheckedOut, bool VersionNow, object Comment, ref string FileName)
        {
            var fileName = ArchiveFileName(GUID);
            var version = CrmServer.Scalar(_Connection, "SELECT MAX(VERSION) FROM ARCHIVE WHERE FILENAME = @p0 AND CHECKEDOUT = 1", fileName);
            if (version == null || version == DBNull.Value) return false;

            if (VersionNow)
                CrmServer.Execute(_Connection, "INSERT INTO ARCHIVE (FILENAME, VERSION, FILEDATA, VERSIONCOMMENT) VALUES (@p0, @p1, @p2, @p3)", fileName, Convert.ToInt64(version) + 1, FileBuffer, Comment);
            else
                CrmServer.Execute(_Connection, "UPDATE ARCHIVE SET FILEDATA = @p2 WHERE FILENAME = @p0 AND VERSION = @p1", fileName, version, FileBuffer);
            CrmServer.Execute(_Connection, "UPDATE ARCHIVE SET CHECKEDOUT = @p1 WHERE FILENAME = @p0", fileName, KeepCheckedOut ? 1 : 0);
            return true;
        }

        private string ArchiveFileName(object documentGuid)
        {
            return Convert.ToString(CrmServer.Scalar(_Connection, "SELECT FILENAME FROM DOCUMENT WHERE GGUID = @p0", documentGuid));
        }
    }
}
