using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace CanaillePlus
{
    public static class ParamsManager
    {
        public static Dictionary<string, string> GetEmissions()
        {
            try
            {
                // On déclare un dictionnaire
                Dictionary<string, string> listEmissions = new Dictionary<string, string>();

                // On récupère la liste des émissions dans app.config
                NameValueCollection emissionList = (NameValueCollection)ConfigurationManager.GetSection("MonGroupe/Emissions");
                // If the section is missing, the cast yields null and the loop throws; the catch
                // below wraps that in the load error. A NameValueCollection yields each key once,
                // so Add never meets a duplicate here.
                foreach (string key in emissionList)
                {
                    listEmissions.Add(key, emissionList[key]);
                }

                return listEmissions;
            }
            catch (Exception ex)
            {
                throw new Exception("Une erreur est survenue durant le chargement de la liste des émissions !", ex);
            }
        }

        public static string GetParamsRtmpDumpName()
        {
            return CanaillePlus.Properties.Settings.Default.RtmpDumpCommand;
        }

        public static string GetUrlWithQuote(string url)
        {
            // Wraps the value in double quotes and escapes inner quotes with a backslash so it
            // reaches rtmpdump as one argument. For example, a"b becomes "a\"b", and null becomes
            // "".
            return "\"" + (url ?? string.Empty).Replace("\"", "\\\"") + "\"";            
        }

        public static string GetParamsFlv(string fileName)
        {
            // fileName is given without extension; ".flv" is appended inside the quotes.
            return "--flv \"" + fileName + ".flv\"";
        }

        public static string GetVideoURL(string url)
        {
            return "--playpath " + url;
        }

        public static string GetEmissionURL(string url)
        {
            return "--pageUrl " + url;
        }
        
        /// <summary>
        /// On récupère le parametre --app qui est stocké dans le fichier settings.setting
        /// </summary>
        public static string App
        {
            // These pieces add the setting without quotes, so a value containing spaces would be
            // split into several arguments.
            get { return "--app " + Properties.Settings.Default.app; }
        }
        /// <summary>
        /// On récupère le parametre --flashVer qui est stocké dans le fichier settings.setting
        /// </summary>
        public static string FlashVersion
        {
            get { return "--flashVer " + Properties.Settings.Default.flashVer; }
        }
        /// <summary>
        /// On récupère le parametre --swfUrl qui est stocké dans le fichier settings.setting
        /// </summary>
        public static string SwfUrl
        {
            get { return "--swfUrl " + Properties.Settings.Default.swfUrl; }
        }
        /// <summary>
        /// On récupère le parametre --tcURL qui est stocké dans le fichier settings.setting
        /// </summary>
        public static string RtmpUrl
        {
            get { return "--tcUrl " + Properties.Settings.Default.tcUrl; }
        }
        /// <summary>
        /// On récupère le parametre --host qui est stocké dans le fichier settings.setting
        /// </summary>
        public static string Host
        {
            get { return "--host " + Properties.Settings.Default.host; }
        }

        public static string GetSearchURL(string emission)
        {
            // The emission name is appended as is, with no URL encoding.
            return Properties.Settings.Default.SearchURL + emission;
        }
    }
}
