using System;
using Microsoft.Win32;

namespace Bralerio.Shared
{
    /// <summary>
    /// Reads the licence stored for an edition and the customer part of a licence key.
    /// </summary>
    internal class CustomerInfo
    {
        private const string REGISTRY_PATH = @"Software\Microsoft\Windows\CurrentVersion";

        /// <summary>
        /// Returns { licence key, serial code } stored for the edition under the registry key,
        /// empty strings where none is stored.
        /// </summary>
        internal string[] GetLicenceKeySerialCode(string registryKeyName, LicenceApplication licenceApplication)
        {
            string[] licence = { "", "" };
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_PATH + @"\" + registryKeyName))
            {
                if (key != null)
                {
                    licence[0] = Convert.ToString(key.GetValue(licenceApplication + "LicenceKey", ""));
                    licence[1] = Convert.ToString(key.GetValue(licenceApplication + "SerialCode", ""));
                }
            }
            return licence;
        }

        /// <summary>
        /// The licence key decrypts to "serial code~customer". Returns the customer part only
        /// where the serial code matches, else "".
        /// </summary>
        internal string GetCustomerInfo(string encryptKey, string serialCode, string licenceKey)
        {
            string licence = new Security().Decrypt256(encryptKey, licenceKey);
            if (licence == null)
                return "";
            string[] parts = licence.Split('~');
            if (parts.Length < 2 || parts[0] != serialCode)
                return "";
            return parts[1];
        }
    }
}
