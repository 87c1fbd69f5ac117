/*
 * Tags which feature a host response is for; Default is 0.
 */
namespace AlmeVio
{
    public enum ResponseFromHostMessageTo
    {
        Default,
        PerformanceConnection,
        FileTransfer,
        WhiteBoard,
        Chat,
        SchedulerConnection
    }
}
