/*
 * Logs the exceptions that the library caught and could not report to a caller.
 */
using System;
using log4net;

/// <summary>
/// Where the library hands the exceptions it caught and could not report.
/// </summary>
public static class CMN_ExceptionMonitor
{
    private static readonly ILog m_log = LogManager.GetLogger(typeof(CMN_ExceptionMonitor));

    /// <summary>
    /// Logs the exception at Error level.
    /// </summary>
    public static void AddException(Exception e)
    {
        m_log.Error("Exception caught", e);
    }
}
