/*
 * Keeps the exceptions that the library caught and could not report to a caller, in the order
 * they happened, and logs each one.
 */
using System;
using System.Collections.Generic;
using log4net;

public static class CMN_ExceptionMonitor
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(CMN_ExceptionMonitor));
    private static readonly List<Exception> s_listException = new List<Exception>();

    public static void AddException(Exception e)
    {
        lock (s_listException)
        {
            s_listException.Add(e);
        }
        s_log.Error("Exception caught", e);
    }
}
