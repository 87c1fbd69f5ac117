/*
 * File transfer states: 0 off, 1 on, 2 to 5 pair user and policy settings.
 */
namespace AlmeVio
{
    public enum EnableFileTransferMode
    {
        Disabled = 0,
        Enabled = 1,
        UserEnabledPolicyEnabled = 2,
        UserEnabledPolicyDisabled = 3,
        UserDisabledPolicyEnabled = 4,
        UserDisabledPolicyDisabled = 5
    }
}
