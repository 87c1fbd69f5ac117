/*
 * Marks which case a message box handles; None is 0 and the default.
 */
namespace AlmeVio
{
    public enum MessageBoxOperationType
    {
        None,
        SchedulerOldHost,
        UnableToConnect
    }
}
