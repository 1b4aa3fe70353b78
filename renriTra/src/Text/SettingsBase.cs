/*
 * Persists a settings object as one multi-string registry value. Save turns the object into text
 * with StringConversion.ConvertToString and writes its lines. Load joins the stored lines with
 * newlines and passes the text to StringConversion.ConvertFromString to fill an existing object,
 * setting default values for the members that no line names.
 */
using System;
using Microsoft.Win32;

namespace renriTra.Text
{
    public class SettingsBase
    {
        /// <summary>
        /// This value name is static, so changing it redirects the saves and loads of every
        /// settings type.
        /// </summary>
        public static string RegValueName
        {
            get { return s_sRegValueName; }
            set { s_sRegValueName = value; }
        }

        public void Save(string sRegKeyName)
        {
            string sValue = StringConversion.ConvertToString(this);
            // Blank lines are dropped here, so the text that Load rebuilds never contains them.
            string[] aLines = sValue.Split(new string[] { Environment.NewLine },
                StringSplitOptions.RemoveEmptyEntries);
            Registry.SetValue(sRegKeyName, RegValueName, aLines, RegistryValueKind.MultiString);
        }

        public static void Load(SettingsBase oSettings, string sRegKeyName)
        {
            string[] aLines = Registry.GetValue(sRegKeyName, RegValueName, null) as string[];
            // A missing value or a value of another kind leaves oSettings unchanged. Save leaves
            // out members at their DefaultValue, so those defaults are put back here; an empty
            // array, saved when every member was at its default, puts back all of them.
            if (aLines != null)
            {
                string sValue = string.Join(Environment.NewLine, aLines);
                StringConversion.ConvertFromString(oSettings, sValue, true);
            }
        }

        protected static string s_sRegValueName = "Settings";
    }
}
