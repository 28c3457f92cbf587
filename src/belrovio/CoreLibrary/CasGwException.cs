/*
 * Exception type thrown by the gW helpers, for example for a bad session ticket or a record that
 * could not be selected.
 */
namespace belrovio.CoreLibrary
{
    using System;

    public class CasGwException : ApplicationException
    {
        public CasGwException(string message) : base(message)
        {
        }

        public CasGwException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
