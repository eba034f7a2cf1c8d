/*
 * Reads EXCEPTION_STACKTRACE_STATUS from appSettings once on first use; an absent key means null.
 */
using System.Configuration;

namespace FT.GenericBL
{
    public static class GenericConfigManager
    {
        public static readonly string EXCEPTION_STACKTRACE_STATUS = ConfigurationManager.AppSettings["EXCEPTION_STACKTRACE_STATUS"];
    }
}
