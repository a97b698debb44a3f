/*
 * Defines the log categories; values are implicit, so LogEvent is 0 and Log3DCamera is 10, and
 * reordering members renumbers them.
 */
namespace ObvoRo.CommonDefine
{
    /// <summary>
    /// 输出文件类型
    /// </summary>
    public enum LogType {
        LogEvent,
        LogFlow,
        LogAlarm,
        LogDebug,
        LogSocket,
        LogPPCSocket,
        LogJudge,
        LogException,
        LogTime,
        LogButton,
        Log3DCamera,
    };
}
