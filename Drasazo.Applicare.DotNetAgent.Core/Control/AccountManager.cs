/*
 * Finds the Windows account that the ASP.NET process model names, turns an account name into its
 * SID string, and adds or removes per-user environment variables in that account's registry hive.
 * A caller goes from name to SID with LookupAccountSid, then passes that SID to the two registry
 * methods, which both open HKEY_USERS\<sid>\Environment.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Drasazo.Applicare.DotNetAgent.Core.Control.Native;
using Drasazo.Applicare.DotNetAgent.Core.Logging;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
    public class AccountManager
    {
        public string GetAccountName()
        {
            try
            {
                var xmlDocument = new XmlDocument();
                var runtimeDirectory = RuntimeEnvironment.GetRuntimeDirectory();
                var machineConfigurationPath = Path.Combine(runtimeDirectory, @"CONFIG\machine.config");
                xmlDocument.Load(machineConfigurationPath);

                // The first processModel element that carries a userName decides, compared without
                // case: "machine" maps to ASPNET, "SYSTEM" to null, and anything else is returned
                // as written.
                var processModelElements = xmlDocument.GetElementsByTagName("processModel");
                for (var i = 0; i < processModelElements.Count; ++i)
                {
                    var attributes = processModelElements[i].Attributes;
                    var userNameAttribute = attributes["userName"];
                    if (userNameAttribute != null)
                    {
                        var userName = userNameAttribute.InnerText;
                        if (userName.Equals("machine", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return "ASPNET";
                        }
                        if (userName.Equals("SYSTEM", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return null;
                        }
                        return userName;
                    }
                }
            }
            catch (Exception exception)
            {
                // A missing or unreadable machine.config is logged as a warning and falls through
                // to the ASPNET default, the same result as finding no userName attribute.
                LoggerWrapper.Instance.LogException(exception, EventLogEntryType.Warning);
            }

            return "ASPNET";
        }

        public string LookupAccountSid(string accountName)
        {
            var sidLength = 0;
            var sid = new byte[sidLength];

            var domainLength = 0;
            var domainName = new StringBuilder();
            var use = 0;

            NativeMethods.LookupAccountName(Environment.MachineName, accountName, sid, ref sidLength, domainName, ref domainLength, out use); // Retrieve sidLength and domainLength so as to allocate correct size buffers
            sid = new byte[sidLength];
            domainName = new StringBuilder(domainLength);

            string accountSid = null;
            IntPtr stringSid;
            // The second lookup must succeed before the SID is converted; if either call fails the
            // method returns null. The string from ConvertSidToStringSidW is allocated by Windows
            // and is freed with LocalFree in finally, even when copying it into a managed string
            // throws.
            if (NativeMethods.LookupAccountName(Environment.MachineName, accountName, sid, ref sidLength, domainName, ref domainLength, out use) && NativeMethods.ConvertSidToStringSidW(sid, out stringSid))
            {
                try
                {
                    accountSid = Marshal.PtrToStringUni(stringSid);
                }
                finally
                {
                    NativeMethods.LocalFree(stringSid);
                }
            }
            return accountSid;
        }

        public void AppendEnvironmentVariables(string accountSid, StringDictionary variables)
        {
            var root = Registry.Users;
            // Opened writable; if the account has no Environment key, OpenSubKey returns null and
            // nothing is written. Existing values with the same names are overwritten.
            using (var environmentKey = root.OpenSubKey(accountSid + "\\Environment", true))
            if (environmentKey != null)
            {
                foreach (DictionaryEntry variable in variables)
                {
                    environmentKey.SetValue((string)variable.Key, variable.Value);
                }
            }
        }

        public void RemoveEnvironmentVariables(string accountSid, StringDictionary variables)
        {
            var root = Registry.Users;
            using (var environmentKey = root.OpenSubKey(accountSid + "\\Environment", true))
            if (environmentKey != null)
            {
                foreach (DictionaryEntry variable in variables)
                {
                    // Passing false skips a name that is not present instead of throwing.
                    environmentKey.DeleteValue((string)variable.Key, false);
                }
            }
        }
    }
}
