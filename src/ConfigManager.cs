/*
 * Reads the three notice-page settings from appSettings once, on first use of the class; an absent
 * key leaves its field null.
 */
using System.Configuration;

public static class ConfigManager
{
    public static readonly string NOTICE_PAGE_STATUS = ConfigurationManager.AppSettings["NOTICE_PAGE_STATUS"];
    public static readonly string NOTICE_PAGE = ConfigurationManager.AppSettings["NOTICE_PAGE"];
    public static readonly string NOTICE_PAGE_URL = ConfigurationManager.AppSettings["NOTICE_PAGE_URL"];
}
