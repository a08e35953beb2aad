/*
 * Installer custom action that checks the FreeDNS credentials entered during setup and then writes
 * the update service's configuration file. Install reads the username, password, optional API URL
 * and install path from the installer context. It hashes the credentials with CalculateSHA1 and
 * downloads the account's host list as XML. An authentication error aborts the install. Otherwise
 * every returned host goes into the service's appSettings together with fixed defaults for
 * interval, logging and mail.
 */
using System;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace LoginCustomAction
{
    /// <summary>
    /// Marks the class so installer tooling picks it up and runs Install as a custom action.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class LoginCustomAction : System.Configuration.Install.Installer
    {
        #region CalculateSHA1

        public string CalculateSHA1(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();
            // BitConverter yields dash-separated uppercase pairs such as "A1-B2-…"; removing the
            // dashes leaves 40 hex characters.
            return BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
        }
        #endregion

        #region Install
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
            string username = Context.Parameters["username"];
            string password = Context.Parameters["password"];
            // Without an apiurl parameter the public FreeDNS API endpoint is used.
            string apiUrl = Context.Parameters["apiurl"] ?? "https://freedns.afraid.org/api/";
            // Credentials are joined with a pipe before hashing, so user "bob" with password "pw"
            // hashes "bob|pw".
            string shaText = CalculateSHA1(username + "|" + password);
            UTF8Encoding utf8 = new UTF8Encoding();
            string xmlResult;
            using (WebClient client = new WebClient())
            {
                xmlResult = utf8.GetString(client.DownloadData(apiUrl + "?action=getdyndns&sha=" + shaText + "&style=xml"));
            }
            // Only this error text is recognised; any other reply goes to LoadXml, which throws if
            // it is not XML.
            if (xmlResult.Trim().Contains("ERROR: Could not authenticate"))
            {
                throw new InstallException("ERROR: Could not authenticate into FreeDNS");
            }
            else
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                document.XmlResolver = null;
                document.LoadXml(xmlResult);
                string path = Context.Parameters["path"];
                string appPath = Path.Combine(path, "FreeDNSUpdateService.exe");
                Configuration configFile = ConfigurationManager.OpenExeConfiguration(appPath);
                // Clearing first means every key below replaces any setting left by an earlier
                // install.
                configFile.AppSettings.Settings.Clear();
                configFile.AppSettings.Settings.Add("FreeDNSUserName", username);
                configFile.AppSettings.Settings.Add("FreeDNSPassword", password);
                configFile.AppSettings.Settings.Add("MonitorizationInterval", "10");
                configFile.AppSettings.Settings.Add("CreateLogFiles", "true");
                configFile.AppSettings.Settings.Add("HistoryLogDays", "10");
                string hosts = string.Empty;
                foreach (XmlNode node in document.SelectNodes("xml/item/host"))
                {
                    hosts += node.InnerText + ";";
                }
                // Hosts "a" and "b" give "a;b"; with no host nodes the Domains value is empty.
                hosts = hosts.TrimEnd(';');
                configFile.AppSettings.Settings.Add("Domains", hosts);

                configFile.AppSettings.Settings.Add("smtpHost", "127.0.0.1");
                configFile.AppSettings.Settings.Add("smtpPort", "25");
                configFile.AppSettings.Settings.Add("smtpSSL", "false");
                configFile.AppSettings.Settings.Add("smtpSSLUser", "");
                configFile.AppSettings.Settings.Add("smtpSSLPassword", "");
                configFile.AppSettings.Settings.Add("smtpTo", "example@gmail.com");

                configFile.AppSettings.Settings.Add("NotifyIPChanged", "false");
                configFile.AppSettings.Settings.Add("NotifyError", "false");
                // Nothing is written to the service's config file until Save.
                configFile.Save();
            }
        }
        #endregion
    }
}
