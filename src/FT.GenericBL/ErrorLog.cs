/*
 * Appends timestamped exception entries to App_Data/ErrorLog.txt under the web application's root,
 * and one lock serializes writers within this AppDomain.
 */
using System;
using System.IO;
using System.Web;

namespace FT.GenericBL
{
    public static class ErrorLog
    {
        private static readonly object logLock = new object();

        // Appends one entry to App_Data/ErrorLog.txt; the stack trace is added when stackTraceStatus is "ON".
        public static void WriteLog(string page, string method, string stackTraceStatus, Exception ex)
        {
            string folder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            string entry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + page + " " + method + ": " + ex.Message + Environment.NewLine;
            // The comparison is exact and case-sensitive, so "on" or a null setting leaves the
            // trace out.
            if (stackTraceStatus == "ON")
            {
                entry += ex.StackTrace + Environment.NewLine;
            }
            lock (logLock)
            {
                // This does nothing when the folder exists, so a site without App_Data still gets
                // its log.
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "ErrorLog.txt"), entry);
            }
        }
    }
}
