/*
 * Holds two per-user settings through ApplicationSettingsBase: the saved login as one string, and
 * whether it should be saved, which default to empty and false. Default hands out one shared
 * instance, wrapped by Synchronized and made when the class is first used, and each property reads
 * and writes its value by key through the base indexer.
 */
namespace SolviNia.Properties
{
    /// <summary>
    /// The user's settings: the saved login, and whether it is saved.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Credential
        {
            get
            {
                return ((string)(this["Credential"]));
            }
            set
            {
                this["Credential"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CredShouldSave
        {
            get
            {
                // The cast to bool holds even before anything is saved, because the attribute
                // gives the default "False".
                return ((bool)(this["CredShouldSave"]));
            }
            set
            {
                this["CredShouldSave"] = value;
            }
        }
    }
}
