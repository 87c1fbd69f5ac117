using AlmeVio;
using System;

namespace ZaldaRio
{
    /// <summary>
    /// Singleton class to hold common methods
    /// </summary>
    internal class CommonMethods
    {
        #region Singleton Declaration

        /// <summary>
        /// class instance parameter
        /// </summary>
        private static CommonMethods instance = null;
        /// <summary>
        /// Lock Object
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Private Constructor of class
        /// </summary>
        private CommonMethods()
        {

        }

        /// <summary>
        /// Property to get instance
        /// </summary>
        public static CommonMethods GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new CommonMethods();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method to display notification
        /// </summary>
        /// <param name="message">message to display in notidication</param>
        public void DisplayNotification(string message = "Notification Displayed", int timeOut = PredefinedElements.NOTIFICATION_TIME_OUT)
        {
            try
            {
                NotificationContent content = new NotificationContent
                {
                    Message = message
                };
                NotificationManager.GetInstance.Show(content, timeOut);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ DisplayNotification : " + ex.ToString());
            }
        }
        #endregion
    }
}
