/*
 * Unit tests of the hex, SQL-literal, string-splitting and null-handling conversions in
 * ValueConverter and CasGwHelper. No test here needs a database or a login.
 */
using System;
using System.Globalization;
using System.Threading;
using belrovio.CoreLibrary;
using Xunit;

namespace belrovio.CoreLibrary.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void HexConversionRoundTripsInBothHelpers()
        {
            var data = new byte[] { 0x00, 0x1F, 0xA0, 0xFF };
            // Both helpers must agree. They must accept the 0x prefix or none and either letter
            // case, and they must throw ArgumentException for an odd number of digits, as the
            // three of ABC here.
            foreach (var helper in new Func<string, byte[]>[] { CasGwHelper.HexStrToByteArray, ValueConverter.HexStrToByteArray })
            {
                Assert.Equal(data, helper("0x001FA0FF"));
                Assert.Equal(data, helper("001fa0ff"));
                Assert.Throws<ArgumentException>(() => helper("0xABC"));
            }
            // Output is always upper case with a 0x prefix, so the lower-case input 001fa0ff comes
            // back as 0x001FA0FF.
            Assert.Equal("0x001FA0FF", CasGwHelper.ByteArrayToHexStr(data));
            Assert.Equal("0x001FA0FF", ValueConverter.ByteArrayToHexStr(data));
        }

        [Fact]
        public void ToSqlStringWritesEachTypeAsSqlLiteral()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as decimal separator, and the time separator is set to a
            // dot. The expected strings below with "1.5" and "14:07:09" therefore prove that the
            // conversions ignore the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE") { DateTimeFormat = { TimeSeparator = "." } };
            try
            {
                // A quote inside a string is doubled, and a char is quoted like a string.
                Assert.Equal("'O''Brien'", ValueConverter.ToSqlString("O'Brien"));
                Assert.Equal("0x0A0B", ValueConverter.ToSqlString(new byte[] { 10, 11 }));
                // Dates become timestamp literals in braces. The data service's Open turns these
                // back into plain quoted strings before running the query.
                Assert.Equal("{ts '2024-03-05 14:07:09'}", ValueConverter.ToSqlString(new DateTime(2024, 3, 5, 14, 7, 9)));
                // Booleans are written as 1 and 0, not as words.
                Assert.Equal("1", ValueConverter.ToSqlString(true));
                Assert.Equal("0", ValueConverter.ToSqlString(false));
                Assert.Equal("1.5", ValueConverter.ToSqlString(1.5m));
                Assert.Equal("2.25", ValueConverter.ToSqlString(2.25));
                Assert.Equal("'x'", ValueConverter.ToSqlString('x'));
                Assert.Equal("42", ValueConverter.ToSqlString(42));
                // Null and DBNull both give the bare keyword NULL, without quotes.
                Assert.Equal("NULL", ValueConverter.ToSqlString(DBNull.Value));
                Assert.Equal("NULL", ValueConverter.ToSqlString(null));
                Assert.Equal("2024-03-05 14:07:09", ValueConverter.ObjectToString(new DateTime(2024, 3, 5, 14, 7, 9)));
                Assert.Equal("0.5", ValueConverter.ObjectToString(0.5f));
            }
            finally
            {
                // Restoring the culture in finally keeps the German setting from leaking into
                // later tests on this thread, even when an assert fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ValueHelpersHandleNullAndDbNull()
        {
            Assert.Equal("", ValueConverter.ObjectToString(null));
            Assert.Equal("null", ValueConverter.GetValueInfoString(null));
            Assert.Equal("DBNull", ValueConverter.GetValueInfoString(DBNull.Value));
            Assert.Equal("System.Int32 -> 7", ValueConverter.GetValueInfoString(7));
            // ToInt32Def falls back to the default for DBNull and null but parses a numeric
            // string.
            Assert.Equal(5, ValueConverter.ToInt32Def(DBNull.Value, 5));
            Assert.Equal(5, ValueConverter.ToInt32Def(null, 5));
            Assert.Equal(12, ValueConverter.ToInt32Def("12", 5));
        }

        [Fact]
        public void SeparatedStringIsTrimmedAndEmptiesDropped()
        {
            // Entries are trimmed, and the empty ones from ";;" and from the trailing ";" are
            // dropped, which leaves two.
            Assert.Equal(new[] { "BETAA", "BETAB" }, ValueConverter.SeparatedStringToStringArray(" BETAA ;;BETAB;", ";"));
        }

        [Fact]
        public void ToByteArrayGuidTakesHexOrBytesOnly()
        {
            var bytes = new byte[] { 1, 2 };
            // A byte array comes back as the same instance, not a copy. Null gives null, and a
            // Guid object is refused with FormatException.
            Assert.Same(bytes, ValueConverter.ToByteArrayGuid(bytes));
            Assert.Equal(bytes, ValueConverter.ToByteArrayGuid("0x0102"));
            Assert.Null(ValueConverter.ToByteArrayGuid(null));
            Assert.Throws<FormatException>(() => ValueConverter.ToByteArrayGuid(Guid.NewGuid()));
        }
    }
}
