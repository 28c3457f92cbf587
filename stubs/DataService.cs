using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using gWServices_dotnet;
using Mono.Data.Sqlite;

namespace CrmServerStandIn
{
    /// <summary>
    /// Stand-in of the server's data service: runs queries on the session's database and keeps
    /// the last result with a current row; its relation manager is the service itself.
    /// </summary>
    [Guid("5E74F105-F6C3-40F6-AAF4-874B5BD8309F")]
    public class DataService : SessionService, IGWDataService7, IRelationManager4
    {
        // ADO type codes of the .NET types that the SQLite columns give.
        private static readonly Dictionary<Type, int> AdoTypes = new Dictionary<Type, int>
        {
            { typeof(string), 202 }, { typeof(long), 20 }, { typeof(int), 3 }, { typeof(double), 5 },
            { typeof(decimal), 14 }, { typeof(bool), 11 }, { typeof(DateTime), 135 }, { typeof(byte[]), 204 },
        };

        private SqliteTransaction _Transaction;
        private DataTable _Result = new DataTable();
        private string _TableName;
        private byte[] _NewGuid;

        public IRelationManager4 RelationManager
        {
            get { return this; }
        }

        public object TeamFilter { get; set; }
        public int AbsolutePosition { get; set; }
        public int MaxRecords { get; set; }
        public string JournalUserName { get; set; }

        /// <summary>
        /// Runs the query with SQL Server's hex and timestamp literals turned into SQLite's and
        /// returns the field array: a row a column, with name, ADO type, size, attributes, title,
        /// display width, is-system, precision and scale.
        /// </summary>
        public object Open(string QueryStr, bool FireHose)
        {
            var sql = Regex.Replace(QueryStr, @"\{ts ('[^']*')\}|'(?:[^']|'')*'|\b0x([0-9A-Fa-f]*)",
                m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? "X'" + m.Groups[2].Value + "'" : m.Value);
            _TableName = Regex.Match(sql, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            _Result = new DataTable();
            using (var command = CrmServer.CreateCommand(_Connection, sql))
            using (var reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    _Result.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                while ((MaxRecords <= 0 || _Result.Rows.Count < MaxRecords) && reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    _Result.Rows.Add(values);
                }
            }
            AbsolutePosition = 1;

            var fields = new object[_Result.Columns.Count, 9];
            foreach (DataColumn column in _Result.Columns)
            {
                int adoType;
                var row = new object[] { column.ColumnName, AdoTypes.TryGetValue(column.DataType, out adoType) ? adoType : 202, 0, 0, column.ColumnName, 0, false, 0, 0 };
                for (int j = 0; j < row.Length; j++)
                    fields[column.Ordinal, j] = row[j];
            }
            return fields;
        }

        public object this[string FieldName]
        {
            get { return CurrentRow[FieldName]; }
            set { throw new NotSupportedException(); }
        }

        public object RowCollect
        {
            get { return CurrentRow.ItemArray; }
            set { throw new NotSupportedException(); }
        }

        private DataRow CurrentRow
        {
            get { return _Result.Rows[AbsolutePosition - 1]; }
        }

        public int RecordCount
        {
            get { return _Result.Rows.Count; }
        }

        public int FieldCount
        {
            get { return _Result.Columns.Count; }
        }

        public bool Empty()
        {
            return _Result.Rows.Count == 0;
        }

        public IFieldInfo get_FieldInfo(object Field)
        {
            var column = Field is string ? _Result.Columns[(string)Field] : _Result.Columns[Convert.ToInt32(Field)];
            return new FieldInfo { FieldName = column.ColumnName };
        }

        /// <summary>
        /// The GUID that the next AddNew gives its record.
        /// </summary>
        public object GetAddnewGUID()
        {
            _NewGuid = Guid.NewGuid().ToByteArray();
            return _NewGuid;
        }

        /// <summary>
        /// Inserts a record into the table of the last Open and makes the session's user its owner.
        /// </summary>
        public void AddNew(object FieldList, object Values)
        {
            var guid = _NewGuid ?? (byte[])GetAddnewGUID();
            _NewGuid = null;
            var fields = new List<string>((string[])FieldList) { "GGUID", "INSERTUSER" };
            var values = new List<object>((object[])Values) { guid, JournalUser };
            CrmServer.Execute(_Connection, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _TableName,
                string.Join(", ", fields), string.Join(", ", fields.Select((f, i) => "@p" + i))), values.ToArray());
            CrmServer.Execute(_Connection, "INSERT INTO OWNERS (TABLENAME, RECORDGUID, OWNERGUID) VALUES (@p0, @p1, @p2)", _TableName, guid, _Session.UserGuid);
        }

        /// <summary>
        /// Changes the current row in its table.
        /// </summary>
        public void Update(object Fields, object Values)
        {
            var fields = new List<string>((string[])Fields) { "UPDATEUSER" };
            var values = new List<object>((object[])Values) { JournalUser, CurrentRow["GGUID"] };
            CrmServer.Execute(_Connection, string.Format("UPDATE {0} SET {1} WHERE GGUID = @p{2}", _TableName,
                string.Join(", ", fields.Select((f, i) => f + " = @p" + i)), fields.Count), values.ToArray());
        }

        private string JournalUser
        {
            get { return String.IsNullOrEmpty(JournalUserName) ? _Session.UserName : JournalUserName; }
        }

        public int BeginTrans()
        {
            _Transaction = _Connection.BeginTransaction();
            return 1;
        }

        public void CommitTrans()
        {
            _Transaction.Commit();
            _Transaction = null;
        }

        public void RollbackTrans()
        {
            _Transaction.Rollback();
            _Transaction = null;
        }

        public object GetOwnerRelationArray(string TableName, object GUID)
        {
            var owners = new List<object>();
            using (var command = CrmServer.CreateCommand(_Connection, "SELECT OWNERGUID FROM OWNERS WHERE TABLENAME = @p0 AND RECORDGUID = @p1", TableName, GUID))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    owners.Add(reader[0]);
            }
            return owners.ToArray();
        }

        public void AddLink(string TableNameLeft, string TableNameRight, object GUIDLeft, object GUIDRight, string Attribute, string Text, int Value)
        {
            CrmServer.Execute(_Connection, "INSERT INTO LINKS (TABLENAMELEFT, TABLENAMERIGHT, GUIDLEFT, GUIDRIGHT, ATTRIBUTE) VALUES (@p0, @p1, @p2, @p3, @p4)",
                TableNameLeft, TableNameRight, GUIDLeft, GUIDRight, Attribute);
        }
    }

    public class FieldInfo : IFieldInfo
    {
        public string FieldName { get; set; }
    }
}
