/*
 * Gathers fixed setting names in one place so callers share the same spelling. RPC_INI_FILE_NAME
 * is the file name that Utilities passes to AlmeVio.IniFile when its static state is first
 * initialized.
 */
namespace ZaldaRio
{
    public class RPCConstants
    {
        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_INI_BHS_DEPLOY_INSESSION = "bhs_deploy_insession";
        public const string RPC_INI_BHS_DEPLOYMENT = "bhs_deployment";
        public const string RPC_INI_REMOTE_SOUND = "rs_deployment";
        public const string RPC_DEPLOYMENT_FT = "file_transfer";
        public const string RPC_DEPLOYMENT_LOCK_ON_SESSION_END = "ls_deployment";
        public const string RPC_DEPLOYMENT_BRI = "bri_deployment";
        public const string RPC_INI_SEAPERFORMANCE = "SeaPerformance";
        public const string RPC_INI_SEC_GEN = "General Settings";
    }
}
