/*
 * Static front over one log4net logger named after the Trace type, with one method per level that
 * passes on the message, and for Error also an exception.
 */
#region USING

using log4net;
using log4net.Config;

#endregion

namespace belrovio.CoreLibrary
{
    /// <summary>
    /// Tracing for business and data access components using log4net.
    /// </summary>
    public static class Trace
    {
        private static ILog _Log;

        /// <summary>
        /// Runs once before first use. XmlConfigurator.Configure reads the log4net settings from
        /// the application configuration before the logger is fetched.
        /// </summary>
        static Trace()
        {
            XmlConfigurator.Configure();
            _Log = LogManager.GetLogger(typeof(Trace));
        }

        public static void Debug(string message)
        {
            _Log.Debug(message);
        }

        public static void Info(string message)
        {
            _Log.Info(message);
        }

        public static void Warn(string message)
        {
            _Log.Warn(message);
        }

        public static void Error(string message)
        {
            _Log.Error(message);
        }

        public static void Error(string message, System.Exception ex)
        {
            _Log.Error(message, ex);
        }
    }
}
