using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Net;
using System.IO;
using System.Data;

namespace CanaillePlus.Business
{
    /// <summary>
    /// Downloads the feed once in the constructor and keeps it in a DataSet. GetEmissions only
    /// reads that copy.
    /// </summary>
    public class EmissionManager
    {
        private DataSet _myDS;
        // On créé un event lorsqu'une emission est reçu
        public event EventHandler EmissionReceivedEvent;

        public EmissionManager(string url)
        {
            StreamReader reader = null;

            try
            {
                Uri oUri = new Uri(url);
                WebRequest oReq = WebRequest.Create(oUri);
                WebResponse oResp = oReq.GetResponse();

                reader = new StreamReader(oResp.GetResponseStream());

                _myDS = new DataSet();
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are ignored and no resolver is set, so reading the feed never fetches
                // external DTDs or entities.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                _myDS.ReadXml(XmlReader.Create(reader, settings));
            }
            catch (Exception ex)
            {
                throw new Exception("Erreur durant l'initialisation du fichier XML !", ex);
            }
            finally
            {
                // Closing the reader also closes the response stream.
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// On récupère les émissions
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Emission> GetEmissions()
        {
            try
            {
                // On créé une liste d'émissions
                List<Emission> emissionList = new List<Emission>();

                // On initialise les champs qui seront remplis à partir du flux xml
                string date = string.Empty;
                string heure = string.Empty;
                string titre = string.Empty;
                string urlBasDebit = string.Empty;
                string urlHautDebit = string.Empty;
                string urlHD = string.Empty;
                string description = string.Empty;
                string image_file = string.Empty;
                string sous_titre = string.Empty;

                // On lit notre fichier xml
                XmlDocument doc = new XmlDocument();
                // The DataSet is serialised back to XML so the feed can be walked by element name.
                doc.LoadXml(_myDS.GetXml());

                // On récupère les émissions
                XmlNodeList videos = doc.DocumentElement.GetElementsByTagName("VIDEO");

                // INFOS and MEDIA must exist in every VIDEO. If one is missing, the dereference
                // throws and the whole list is lost through the catch below. The inner nodes may
                // be missing, since GetValue accepts null.
                foreach (XmlNode videoNode in videos)
                {
                    // Info groupe
                    XmlNode infoNodeInGroup = videoNode.SelectSingleNode("INFOS");

                    // Info titre et description
                    XmlNode infoNode = infoNodeInGroup.SelectSingleNode("PUBLICATION");
                    XmlNode titrageNode = infoNodeInGroup.SelectSingleNode("TITRAGE");

                    // On récupère la date et l'heure
                    date = this.GetValue(infoNode, "DATE");
                    heure = this.GetValue(infoNode, "HEURE");
                    description = this.GetValue(infoNodeInGroup, "DESCRIPTION");

                    // On récupère le titre et le sous titre
                    titre = this.GetValue(titrageNode, "TITRE");
                    sous_titre = this.GetValue(titrageNode, "SOUS_TITRE");

                    // Medias
                    XmlNode medias = videoNode.SelectSingleNode("MEDIA");
                    XmlNode videomedias = medias.SelectSingleNode("VIDEOS");
                    XmlNode imagemedias = medias.SelectSingleNode("IMAGES");

                    // On recupere les differentes url des videos
                    urlBasDebit = this.GetValue(videomedias, "BAS_DEBIT");
                    urlHautDebit = this.GetValue(videomedias, "HAUT_DEBIT");
                    urlHD = this.GetValue(videomedias, "HD");

                    // On recupere l'url de l'image
                    image_file = this.GetValue(imagemedias, "PETIT");

                    // On verifie si on a une valeur dans l'url de la video
                    if (urlBasDebit.Contains("rtmp://"))
                    {
                        // On instancie notre objet Emission
                        Emission emission = new Emission(date, heure, titre,
                            urlBasDebit, urlHautDebit, urlHD, 0, 0, 0, image_file,
                            description, sous_titre);

                        // On ajoute l'objet emission à notre liste
                        emissionList.Add(emission);

                        // On déclenche l'evenement lorsqu'on récupère une emission
                        this.OnRaiseEmissionReceivedEvent(new EventArgs(), emission);
                    }

                }

                return emissionList;
            }
            catch (Exception ex)
            {
                // The inner message is copied into the new message as well as kept as
                // InnerException.
                throw new Exception("Erreur durant le chargement du fichier XML : " + ex.Message, ex);
            }
        }

        // Wrap event invocations inside a protected virtual method
        // to allow derived classes to override the event invocation behavior
        protected virtual void OnRaiseEmissionReceivedEvent(EventArgs e, Emission em)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler handler = EmissionReceivedEvent;
            if (handler != null)
            {
                // The sender is the Emission, not this manager, so handlers must cast sender to
                // Emission.
                handler(em, e);
            }
        }

        private string GetValue(XmlNode node, string element)
        {
            string value = string.Empty;
            // Returns the Value of the first child, which is the text when that child is a text
            // node. It returns an empty string when the node or element is missing or the element
            // has no children.
            if (node != null && node.SelectSingleNode(element) != null && node.SelectSingleNode(element).HasChildNodes)
                value = node.SelectSingleNode(element).ChildNodes[0].Value;
            return value;
        }

        /// <summary>
        /// On récupère l'url pour le telechargement
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetUrlForDownload(string url)
        {
            try
            {
                // Returns the URL unchanged; nothing inside the try can throw.
                return url;
            }
            catch (Exception ex)
            {
                throw new Exception("Erreur lors de la récupération de l'URL ! " + ex.Message);
            }
        }
    }
}
