using System;
using System.Net;
using System.IO;

namespace CanaillePlus
{
    public static class DetectNewVersion
    {
        private const string TAG_VERSION = "<CurrentVersion>";
        private const string TAG_URL = "<urlPost>";
        private const string TAG_URL_CLOSE = "</urlPost>";
        private static string _infoInFile;
        /// <summary>
        /// On regarde si une nouvelle version existe ou non
        /// </summary>
        public static bool NewVersionExist()
        {
            // Any failure (network, missing tag, unparsable number) reports "no new version"
            // rather than throwing.
            try
            {
                int versionInFile = 0;
                int versionInApp = 0;

                StreamReader oStmReader = null;

                Uri oUri = new Uri(Properties.Resources.UrlFileInfo);
                WebRequest oReq = WebRequest.Create(oUri);
                using (WebResponse oResp = oReq.GetResponse())
                {
                    oStmReader = new StreamReader(oResp.GetResponseStream());
                    _infoInFile = oStmReader.ReadToEnd();
                }

                versionInFile = GetVersionInFile();
                versionInApp = TransformVersionToInt(Properties.Resources.Version);
                
                return versionInFile > versionInApp;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// On récupère la version qui est dans le fichier info
        /// </summary>
        /// <returns>version</returns>
        private static int GetVersionInFile()
        {
            // Reads exactly the 5 characters after the tag, so the remote version must be written
            // as A.B.C.
            string version = _infoInFile.Substring(_infoInFile.IndexOf(TAG_VERSION) + (TAG_VERSION.Length), 5);
            return TransformVersionToInt(version);
        }

        /// <summary>
        /// On récupère l'url dans le fichier info
        /// </summary>
        /// <returns>url de telechargement</returns>
        public static string GetUrlInFile()
        {
            // _infoInFile is only filled by NewVersionExist, so this returns empty until that call
            // has downloaded the file.
            if (!string.IsNullOrEmpty(_infoInFile))
            {
                // Length of the text between <urlPost> and </urlPost>.
                int posEndUrl = _infoInFile.IndexOf(TAG_URL_CLOSE) - _infoInFile.IndexOf(TAG_URL) - TAG_URL.Length;

                string url = _infoInFile.Substring(_infoInFile.IndexOf(TAG_URL) + TAG_URL.Length, posEndUrl);

                return url;
            }
            else
            {
                return string.Empty;
            }
        }
       
        /// <summary>
        /// Methode pour comparer la version avec les chiffres exemple A.B.C ou A.B
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private static int TransformVersionToInt(string version)
        {
            // Dots are removed and the digits are read as one number: "1.2.3" gives 123, "1.2"
            // gives 12. Any other non-digit makes int.Parse throw.
            return int.Parse(version.Replace(".", string.Empty));
        }
    }
}
