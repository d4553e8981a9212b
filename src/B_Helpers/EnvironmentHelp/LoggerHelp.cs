/*
 * Sends application log messages to eight NLog loggers, each fetched once by a fixed name, so the
 * NLog configuration decides where each category ends up. Each static method picks one logger for
 * a message category and a level. The loggers are the only shared state, and the methods can be
 * called in any order.
 */
using NLog;
using System;

public class LoggerHelp
{
    #region Logger

    /// <summary>
    /// These are resolved when the type is initialized; whether anything is written depends on NLog
    /// rules matching these logger names.
    /// </summary>
    private static readonly Logger loginfo = LogManager.GetLogger("loginfo");
    private static readonly Logger logerror = LogManager.GetLogger("logerror");
    private static readonly Logger logmqtt = LogManager.GetLogger("logmqtt");
    private static readonly Logger logsInfo = LogManager.GetLogger("logsInfo");
    private static readonly Logger logsMEStIME = LogManager.GetLogger("logsMEStIME");
    private static readonly Logger logsSql = LogManager.GetLogger("logsSql");
    private static readonly Logger logsSysErrorLog = LogManager.GetLogger("logsSysErrorLog");
    private static readonly Logger logsSysErrorLogcn = LogManager.GetLogger("logsSysErrorLogcn");

    /// <summary>
    /// (成功)
    /// </summary>
    public static void WriteInfo(string info)
    {
       loginfo.Info(info);
    }

    /// <summary>
    /// (MQTT) 日志
    /// </summary>
    public static void WriteMqtt(string info)
    {
        logmqtt.Info(info);
    }

    /// <summary>
    /// (系统报错)
    /// </summary>
    public static void WriteError(string error)
    {
        // This overload logs at Info level, even though it writes to the error logger.
        logerror.Info(error);
    }
    /// <summary>
    /// (系统报错)
    /// </summary>
    public static void WriteError(string info,Exception ex)
    {
        logerror.Error(info, ex);
    }




    /// <summary>
    /// (系统异常)
    /// </summary>
    public static void WriteEX(Exception ex)
    {
        // InnerException is joined through its string form, so a null inner exception gives an
        // empty line. The trailing "SysErrorLog" is passed to NLog as a message argument.
        logsSysErrorLog.Error(ex.Message + "\r\n" + ex.InnerException + "\r\n" + ex.StackTrace + "\r\n" + ex.Source, "SysErrorLog");
    }

    /// <summary>
    /// (系统异常)
    /// </summary>
    /// <param name="ErrorName">异常方法名</param>
    public static void WriteEX(string ErrorName,Exception ex)
    {
        logsSysErrorLog.Error(ErrorName + "\r\n" +  ex.Message + "\r\n" + ex.InnerException + "\r\n" + ex.StackTrace + "\r\n" + ex.Source, "SysErrorLog");
    }


    /// <summary>
    ///  日志（默认）
    /// </summary>
    public static void WriteLog(string message)
    {
        logsInfo.Info(message);
    }


    /// <summary>
    /// (流程) 日志
    /// </summary>
    /// <param name="message">日志内容</param>
    /// <param name="direName">文件夹名</param>
    public static void WriteLog(string message, string direName)
    {
        // A direName that matches no case, including null, is not logged at all.
        switch (direName)
        {
            case "Info":

                logsInfo.Info(message, "Info");
                break;

            case "SysErrorLog":
                logsSysErrorLog.Info(message, "SysErrorLog");
                break;

            case "SQL执行":
                // This is the only case that passes no second argument.
                logsSql.Info(message);
                break;

            case "MESTime":
                logsMEStIME.Info(message, "MESTime");
                break;

            case "系统报错":
                logsSysErrorLogcn.Info(message, "系统报错");
                break;
        }

    }




    #endregion Logger
}
