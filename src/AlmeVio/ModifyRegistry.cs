#region Namespaces
using Microsoft.Win32;
using System;
#endregion
namespace AlmeVio
{
    public class ModifyRegistry
    {

        #region Variable Declaration
        bool showError;
        #endregion

        #region Properties
        public bool ShowError
        {
            get { return this.showError; }
            set { this.showError = value; }
        }
        
        public string SubKey
        {
            get { return this.subKey; }
            set { this.subKey = value; }
        }
        
        public RegistryKey BaseRegistryKey
        {
            get { return this.baseRegistryKey; }
            set { this.baseRegistryKey = value; }
        }
        #endregion

        #region    Public Methods

        public string Read(string KeyName,string subKey = "")
        {
            // Opening the registry key
            RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);
            // If the RegistryKey exists 
            if (rk == null) return null;
            try
            {
                return (string)rk.GetValue(KeyName.ToUpper());
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in Reading registry [" + KeyName.ToUpper() +"]" + ex.ToString());
                return null;
            }
        }

        public bool Write(string KeyName, object Value, RegistryKey baseRegistryKey, string subKey = "")
        {
            try
            {
                RegistryKey rk = baseRegistryKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.Default);
                rk.SetValue(KeyName.ToUpper(), Value);
                rk.Close();
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in Writing registry [" + KeyName.ToUpper() + "]" + ex.ToString());
                return false;
            }
        }

        public bool DeleteKey(string KeyName)
        {
            try
            {
                // Opening the registry key
                RegistryKey rk = baseRegistryKey.CreateSubKey(subKey);
                // If the RegistryKey exists 
                if (rk == null)
                    return true;
                else
                    rk.DeleteValue(KeyName);

                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + subKey);
                return false;
            }
        }

        public bool DeleteSubKeyTree()
        {
            try
            {
                // Opening the registry key
                RegistryKey rk = baseRegistryKey;
                // If the RegistryKey exists
                if (rk.OpenSubKey(subKey) != null)
                    rk.DeleteSubKeyTree(subKey);

                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + subKey);
                return false;
            }
        }

        public int SubKeyCount()
        {
            try
            {
                // Opening the registry key
                RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);
                // If the RegistryKey exists 
                if (rk != null) return rk.SubKeyCount;
                else return 0;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving subkeys of " + subKey);
                return 0;
            }
        }

        public int ValueCount()
        {
            try
            {
                // Opening the registry key
                RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);
                // If the RegistryKey exists 
                if (rk != null) return rk.ValueCount;
                else return 0;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving keys of " + subKey);
                return 0;
            }
        }

        #endregion

        #region Private Methods        
        void ShowErrorMessage(Exception e, string Title)
        {
            if (showError == true)
                Log.WriteErrorLog("Error in ShowErrorMessage " + e.Message);
        }
        #endregion

        #region Variable Declaration
        string subKey = "SOFTWARE\\CALVABEX7623";  // default 
        RegistryKey baseRegistryKey = Registry.ClassesRoot;
        #endregion
    }
}
