/*
 * Checks helpers that run without a session ticket: type-code translation, field-list setup and
 * lookup, hashing, password round trips, archive file naming and the session-context string. Each
 * test works on its own inputs or a fresh list, so the tests share no state.
 */
using System;
using System.Data;
using System.Linq;
using belrovio.CoreLibrary;
using Xunit;

namespace belrovio.CoreLibrary.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void DbTypeTranslatorLooksUpTypes()
        {
            Assert.Equal(typeof(string), DbTypeTranslator.GetNetTypeByAdoType(202));
            Assert.Equal("varbinary", DbTypeTranslator.GetSqlTypeNameByAdoType(204));
            Assert.Equal("time", DbTypeTranslator.GetSqlTypeNameByAdoType(134));
            Assert.Equal("System.DateTime", DbTypeTranslator.GetNetTypeFullNameByAdoType(135));
            Assert.Equal("Int64", DbTypeTranslator.GetNetTypeNameByAdoType(20));
            Assert.Equal(typeof(decimal), DbTypeTranslator.GetNetTypeByDbType(DbType.Decimal));
            Assert.Equal(typeof(object), DbTypeTranslator.GetNetTypeByDbType(DbType.Object));
            Assert.Equal(DbType.String, DbTypeTranslator.GetDbTypeByNetType(typeof(string)));
            Assert.Equal(DbType.Int32, DbTypeTranslator.GetDbTypeByNetType(typeof(int)));
            // An unknown ADO code and a .NET type with no mapping both throw ArgumentException
            // rather than falling back to a default.
            Assert.Throws<ArgumentException>(() => DbTypeTranslator.GetNetTypeByAdoType(999));
            Assert.Throws<ArgumentException>(() => DbTypeTranslator.GetDbTypeByNetType(typeof(Uri)));
        }

        [Fact]
        public void FieldInfoListIsSetUpFromFieldArray()
        {
            // In each row, column 0 is the field name, column 1 the ADO type code that becomes
            // DataType, column 2 the field size and column 6 the system flag; the other columns go
            // unchecked here.
            var fields = new object[,]
            {
                { "GGUID", 204, 16, 0, "Id", 10, true, 0, 0 },
                { "NAME", 202, 50, 0, "Name", 20, false, 0, 0 },
            };
            var list = new CasGwFieldInfoList();
            list.SetupList(fields);

            Assert.Equal(2, list.Count);
            // Lookups ignore case, so "gguid" finds the field set up as GGUID.
            Assert.Equal(typeof(byte[]), list["gguid"].DataType);
            Assert.True(list["gguid"].IsSystem);
            Assert.Equal(50, list.GetItemByName("Name").FieldSize);
            Assert.Equal(1, list.IndexOfName("name"));
            // A missing name gives null from the indexer and -1 from IndexOfName instead of an
            // exception.
            Assert.Null(list["MISSING"]);
            Assert.Equal(-1, list.IndexOfName("MISSING"));
        }

        [Fact]
        public void GenerateHashGivesThirteenCharactersWithDash()
        {
            var hash = HashingTools.GenerateHash("some text");
            Assert.Equal(14, hash.Length);
            Assert.Equal('-', hash[6]);
            // The same input must give the same hash, and different input a different one.
            Assert.Equal(hash, HashingTools.GenerateHash("some text"));
            Assert.NotEqual(hash, HashingTools.GenerateHash("other text"));
        }

        [Fact]
        public void PasswordDecryptsToItself()
        {
            // The text includes a non-ASCII letter, so the round trip also covers characters
            // outside ASCII.
            var encrypted = PasswordTools.EncryptPassword("s3cret Pässword");
            Assert.NotEqual("s3cret Pässword", encrypted);
            Assert.Equal("s3cret Pässword", PasswordTools.DecryptPassword(encrypted));
            // Empty input encrypts to an empty string, and null decrypts to an empty string.
            Assert.Equal("", PasswordTools.EncryptPassword(""));
            Assert.Equal("", PasswordTools.DecryptPassword(null));
        }

        [Fact]
        public void ArchiveFileNameKeepsExtensionAndDiffers()
        {
            var first = CasGwHelper.CreateNewArchiveFileName(".pdf");
            Assert.StartsWith("gW~0x", first);
            Assert.EndsWith(".pdf", first);
            // Two calls with the same extension must return different names.
            Assert.NotEqual(first, CasGwHelper.CreateNewArchiveFileName(".pdf"));
        }

        [Fact]
        public void SessionContextListsKeyValuePairs()
        {
            // Splitting on the first '=' only keeps any '=' inside a value whole, and ToDictionary
            // throws on a repeated key, so the parse also checks that keys are unique.
            var pairs = CasGwHelper.GetSessionContext("Import").Split(';').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            Assert.Equal("", pairs["ProductID"]);
            // Module joins the name passed in and the test assembly's file name with a dash.
            Assert.Equal("Import-CoreLibrary.Tests.dll", pairs["Module"]);
            Assert.Equal(Environment.MachineName, pairs["ClientComputer"]);
            Assert.StartsWith("managed:", pairs["ThreadID"]);
            Assert.True(pairs.ContainsKey("Version"));
        }
    }
}
