using System;
using System.Collections.Generic;

#pragma warning disable 1591

namespace AlmeVio
{

    /// <summary>
    /// Model class for Web Excepion
    /// </summary>
    public class WebExceptionResponse
    {
        public string status { get; set; }
        public int code { get; set; }

        public int errorsCount { get; set; }
        public List<Error> errors { get; set; }
    }
    public class Error
    {
        public string description { get; set; }

        public string desciption { get; set; }

    }

    /// <summary>
    /// Model class for New user type
    /// </summary>
    public class NewUserTypeJson
    {
        public string status { get; set; }
        public string code { get; set; }
        public NewUserTypeMessageJson message { get; set; }
        public string errors { get; set; }
    }

    /// <summary>
    /// Model class for message node of New user type json
    /// </summary>
    public class NewUserTypeMessageJson
    {
        public string user_type_info { get; set; } = string.Empty;
        public UserPreferences userPreferences { get; set; }
        public userComputerSettingsJson userComputerSettings { get; set; }
        public List<Dictionary<String, String>> backup_dcflags_available { get; set; }
        public string parent_pt { get; set; }
        public string is_backup_plan_activated { get; set; } = string.Empty;
        public string is_backup_user_registered { get; set; } = string.Empty;
    }

    /// <summary>
    /// Model class for userinfo node of New user type json
    /// </summary>
    public class user_type_infoJson
    {
        public string ecomFlag { get; set; } = string.Empty;
        public string topic { get; set; } = string.Empty;
        public string last_name { get; set; } = string.Empty;
        public string account_status { get; set; } = string.Empty;
        public string userType { get; set; } = string.Empty;
        public string paid_subscription { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string broker_server { get; set; } = string.Empty;
    }

    /// <summary>
    /// Model class for userPreferences of New user type json
    /// </summary>
    public class UserPreferences
    {
        public bool is_admin { get; set; }
        public bool sso_flag { get; set; }
        public bool delete_computer { get; set; }
        public string comp_pref { get; set; }
    }
    /// <summary>
    /// Model class for usercomputer settings of New user type json
    /// </summary>
    public class userComputerSettingsJson
    {
        public string concurrent_remote_sessions { get; set; }
        public string remote_print { get; set; }
        public string sys_auth { get; set; }
        public string remote_reboot { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string file_transfer { get; set; }
        public string remote_sound { get; set; }
    }
}  // end of namespace 
