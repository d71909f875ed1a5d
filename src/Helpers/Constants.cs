/*
 * Fallback values for settings: user password, server URL, auth code, employee card, four button
 * colors and labels, the alert repeat interval and three notification sound names.
 */
namespace EmsMobileApp.Helpers
{
    class Constants
    {
        public const string DEFAULT_USER_PASSWORD = "123456";
        /// <summary>
        /// A bare scheme with no host. Utilities.IsEmptyUrl treats this exact value as meaning no
        /// URL is configured.
        /// </summary>
        public const string DEFAULT_URL = "http://";
        public const string DEFAULT_EMS_AUTH_CODE = "AuthCode";
        public const string DEFAULT_EMPLOYEE_CARD = "000000";
        /// <summary>
        /// Hex RGB color strings, one for each of the four buttons.
        /// </summary>
        public const string DEFAULT_BUTTON_1_COLOR = "#ffbb0f";
        public const string DEFAULT_BUTTON_2_COLOR = "#32e335";
        public const string DEFAULT_BUTTON_3_COLOR = "#fc5426";
        public const string DEFAULT_BUTTON_4_COLOR = "#407cff";
        public const string DEFAULT_BUTTON_1_NAME = "Button 1";
        public const string DEFAULT_BUTTON_2_NAME = "Button 2";
        public const string DEFAULT_BUTTON_3_NAME = "Button 3";
        public const string DEFAULT_BUTTON_4_NAME = "Button 4";
        /// <summary>
        /// The interval is measured in seconds.
        /// </summary>
        public const int DEFAULT_REPEAT_ALERT_INTERVAL_SECONDS = 15;
        public const string DEFAULT_NOTIFICATION_SOUND_1 = "Classic";
        public const string DEFAULT_NOTIFICATION_SOUND_2 = "Alarm";
        public const string DEFAULT_NOTIFICATION_SOUND_3 = "Police";
    }
}
