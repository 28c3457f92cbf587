/*
 * Translates between ADO type codes, SQL Server type names, .NET types, DbType and SqlDbType using
 * one static table of DbTypeItem rows. Every lookup walks the table in declaration order and
 * returns the first row whose key column matches, so where a key occurs in several rows the
 * earlier row decides the answer. A lookup that finds no row throws ArgumentException.
 * GetNetTypeByDbType and GetDbTypeByNetType each answer one special case before scanning.
 */
#region USING

using System;
using System.Data;

#endregion

namespace belrovio.CoreLibrary
{
    /// <summary>
    /// One row of the translation table. The constructor sets the public fields and the
    /// DbTypeTranslator lookups read them.
    /// </summary>
    internal class DbTypeItem
    {
        public string SqlTypeName;
        public int AdoType;
        /// <summary>
        /// Caches netType.FullName, e.g. "System.String" for typeof(String), which
        /// GetNetTypeFullNameByAdoType returns.
        /// </summary>
        public string NetTypeName;
        public Type NetType;
        public DbType DbType;
        public SqlDbType SqlDbType;

        /// <summary>
        /// netType must not be null, because its FullName is read here.
        /// </summary>
        public DbTypeItem(string sqlTypeName, int adoType, Type netType, DbType dbType, SqlDbType sqlDbType)
        {
            SqlTypeName = sqlTypeName;
            AdoType = adoType;
            NetTypeName = netType.FullName;
            NetType = netType;
            DbType = dbType;
            SqlDbType = sqlDbType;
        }
    }

    public class DbTypeTranslator
    {
        /// <summary>
        /// Row order matters because keys repeat: ADO code 6 is in both the money and smallmoney
        /// rows, codes 133 and 135 are in the datetime and datetime2 rows, and typeof(String) is in
        /// six rows. Each lookup returns the first match.
        /// </summary>
        private static DbTypeItem[] m_arrItems = new DbTypeItem[]
        {
            // Zeichen-Datentypen
            new DbTypeItem("varchar", 200, typeof(String), DbType.AnsiString, SqlDbType.VarChar),
            new DbTypeItem("char", 129, typeof(String), DbType.AnsiStringFixedLength, SqlDbType.Char),
            new DbTypeItem("nvarchar", 202, typeof(String), DbType.String, SqlDbType.NVarChar),
            new DbTypeItem("nchar", 130, typeof(String), DbType.StringFixedLength, SqlDbType.NChar),
            new DbTypeItem("text", 201, typeof(String), DbType.AnsiString, SqlDbType.Text),
            new DbTypeItem("ntext", 203, typeof(String), DbType.String, SqlDbType.NText),
            // Ganzzahlige Datentypen
            new DbTypeItem("tinyint", 16, typeof(sbyte), DbType.SByte, SqlDbType.TinyInt),
            new DbTypeItem("tinyint", 17, typeof(byte), DbType.Byte, SqlDbType.TinyInt),
            new DbTypeItem("smallint", 2, typeof(short), DbType.Int16, SqlDbType.SmallInt),
            new DbTypeItem("smallint", 18, typeof(ushort), DbType.UInt16, SqlDbType.SmallInt),
            new DbTypeItem("int", 3, typeof(int), DbType.Int32, SqlDbType.Int),
            new DbTypeItem("int", 19, typeof(uint), DbType.UInt32, SqlDbType.Int),
            new DbTypeItem("bigint", 20, typeof(long), DbType.Int64, SqlDbType.BigInt),
            new DbTypeItem("bigint", 21, typeof(ulong), DbType.UInt64, SqlDbType.BigInt),
            // Fließkommazahlen
            new DbTypeItem("float", 5, typeof(double), DbType.Double, SqlDbType.Float),
            new DbTypeItem("real", 4, typeof(float), DbType.Single, SqlDbType.Real),
            // Dezimalzahlen
            new DbTypeItem("decimal", 14, typeof(decimal), DbType.Decimal, SqlDbType.Decimal),
            new DbTypeItem("money", 6, typeof(decimal), DbType.Decimal, SqlDbType.Money),
            new DbTypeItem("smallmoney", 6, typeof(decimal), DbType.Decimal, SqlDbType.Money),
            new DbTypeItem("numeric", 131, typeof(decimal), DbType.Decimal, SqlDbType.Decimal),
            // Logische Datentypen
            new DbTypeItem("bit", 11, typeof(bool), DbType.Boolean, SqlDbType.Bit),
            // Sonstige
            new DbTypeItem("datetime", 133, typeof(DateTime), DbType.DateTime, SqlDbType.DateTime),
            new DbTypeItem("datetime", 135, typeof(DateTime), DbType.DateTime, SqlDbType.DateTime),
            new DbTypeItem("datetime2", 133, typeof(DateTime), DbType.DateTime2, SqlDbType.DateTime2),
            new DbTypeItem("datetime2", 135, typeof(DateTime), DbType.DateTime2, SqlDbType.DateTime2),
            new DbTypeItem("time", 134, typeof(TimeSpan), DbType.Time, SqlDbType.Time),
            // Binärdaten
            new DbTypeItem("binary", 128, typeof(byte[]), DbType.Binary, SqlDbType.Binary),
            new DbTypeItem("varbinary", 204, typeof(byte[]), DbType.Binary, SqlDbType.VarBinary),
            new DbTypeItem("image", 205, typeof(byte[]), DbType.Binary, SqlDbType.Image),
            new DbTypeItem("uniqueidentifier", 72, typeof(Guid), DbType.Guid, SqlDbType.UniqueIdentifier),
        };

        /// <summary>
        /// Example: 6 matches the money row before the smallmoney row, so the result is "money".
        /// 133 returns "datetime" because that row comes before the datetime2 rows.
        /// </summary>
        public static string GetSqlTypeNameByAdoType(int adoType)
        {
            foreach (var item in m_arrItems)
                if (item.AdoType == adoType)
                    return item.SqlTypeName;
            throw new ArgumentException(string.Format("ADO type {0} not supported", adoType));
        }

        public static Type GetNetTypeByAdoType(int adoType)
        {
            foreach (var item in m_arrItems)
                if (item.AdoType == adoType)
                    return item.NetType;
            throw new ArgumentException(string.Format("ADO type {0} not supported", adoType));
        }

        /// <summary>
        /// DbType.Object has no row, so it is answered before the scan with typeof(object). For a
        /// DbType that repeats, the first row wins, e.g. DbType.Decimal gives typeof(decimal) and
        /// DbType.AnsiString gives typeof(String).
        /// </summary>
        public static Type GetNetTypeByDbType(DbType type)
        {
            if (type == DbType.Object) return typeof(object);
            foreach (var item in m_arrItems)
                if (item.DbType == type)
                    return item.NetType;
            throw new ArgumentException(string.Format("DBType {0} not supported", type));
        }

        public static string GetNetTypeFullNameByAdoType(int adoType)
        {
            foreach (var item in m_arrItems)
                if (item.AdoType == adoType)
                    return item.NetTypeName;
            throw new ArgumentException(string.Format("ADO type {0} not supported", adoType));
        }

        /// <summary>
        /// Returns the short type name, e.g. "String" for code 200, where
        /// GetNetTypeFullNameByAdoType returns "System.String".
        /// </summary>
        public static string GetNetTypeNameByAdoType(int adoType)
        {
            foreach (var item in m_arrItems)
                if (item.AdoType == adoType)
                    return item.NetType.Name;
            throw new ArgumentException(string.Format("ADO type {0} not supported", adoType));
        }

        public static DbType GetDbTypeByNetType(Type type)
        {
            // Strings are answered before the scan with DbType.String. The table's first String
            // row would give DbType.AnsiString instead. type must not be null, since Equals is
            // called on it.
            if (type.Equals(typeof(string))) return DbType.String;
            foreach (var item in m_arrItems)
                if (item.NetType == type)
                    return item.DbType;
            throw new ArgumentException(string.Format("Data type {0} not supported", type.Name));
        }
    }
}
