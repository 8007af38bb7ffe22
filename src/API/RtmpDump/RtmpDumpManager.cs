using System;
using System.Diagnostics;
using System.IO;
using CanaillePlus.Business;

namespace CanaillePlus.API.RtmpDump
{
    /// <summary>
    /// Runs rtmpdump for one emission and forwards each line it writes on standard error to
    /// DataReceivedEvent.
    /// </summary>
    public class RtmpDumpManager
    {
        private const string ESPACE = " ";


        // Le processus rtmpdump
        public Process p;

        // La variable qui va contenir le nom du fichier de sortie
        private string _outputFile;
        private string _videoURL;
        private Emission _emission;

        public event DataReceivedEventHandler DataReceivedEvent;

        //On créer un nouveau RtmpDumpManager avec les paramètres suivant
        public RtmpDumpManager(string outputFile, string videoURL, Emission emission)
        {
            _outputFile = outputFile;
            _videoURL = videoURL;
            _emission = emission;
        }

        //On démarre le processus rtmpdump avec les parametres ci dessus
        public void Start()
        {
            try
            {
                System.Diagnostics.ProcessStartInfo info = new ProcessStartInfo();
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.CreateNoWindow = true;
                // Must be false for the output and error streams to be redirected.
                info.UseShellExecute = false;

                // Relative path, resolved against the current working directory and not the
                // executable's folder.
                info.FileName = "API/RtmpDump/rtmpdump.exe";
                info.Arguments = this.GetParameters();
                
                p = Process.Start(info);
                // Subscribing after Start loses nothing, because no lines are delivered before
                // BeginErrorReadLine.
                p.ErrorDataReceived += new DataReceivedEventHandler(p_ErrorDataReceived);
                p.BeginErrorReadLine();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        private void p_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Raised on a thread-pool thread, so UI subscribers must marshal to the dispatcher.
            // e.Data is null when the stream ends.
            this.OnRaiseDataReceivedEvent(e);
        }


        protected virtual void OnRaiseDataReceivedEvent(DataReceivedEventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            DataReceivedEventHandler handler = DataReceivedEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// On clos le process aussi bien pour un arret
        /// que pour une fin de telechargement
        /// </summary>
        public void Stop()
        {
            // _outputFile is deleted unless rtmpdump has already exited with code 0, its finished
            // download. File.Delete does nothing if the file was never created.
            if (p != null)
            {
                bool complete = p.HasExited && p.ExitCode == 0;
                // On coupe le processus
                if (!p.HasExited)
                {
                    p.Kill();
                }
                // On fini de lire le process actuel               
                p.Close();

                // On supprime le fichier qui s'est créé
                if (!complete)
                {
                    File.Delete(_outputFile);
                }
            }
        }

        public Emission CurrentEmission
        {
            get { return _emission; }
            set { _emission = value; }
        }

        public string GetParameters()
        {
            // On récupère la commande pour le rtmp dump
            string commandDump = ParamsManager.GetParamsRtmpDumpName();
            // On met les guillemets à l'url de la video
            string urlVideoWithQuote = ParamsManager.GetUrlWithQuote(_videoURL);
            // On met les guillemets au nom du fichier a sortir            
            string outputWithQuote = ParamsManager.GetUrlWithQuote(_outputFile);

            // Yields: <RtmpDumpCommand> -r  "<video url>" -o "<output>" --resume, with the
            // settings command placed before -r.
            return commandDump + " -r " + ESPACE + urlVideoWithQuote + " -o " + outputWithQuote + " --resume";
        }
    }
}
