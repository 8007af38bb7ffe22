/*
 * Holds one broadcast's metadata and its download state. The constructor builds the date from
 * separate date and time strings and trims the title, subtitle and video URLs. Titre swaps
 * characters that are illegal in file names for "-", and ToString uses that title to make a
 * file-friendly name. Only Width, Height, Size, DlProgress and DownloadCancel raise
 * PropertyChanged, so only changes to those reach bound views; the other setters update silently.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace CanaillePlus.Business
{
    public class Emission : INotifyPropertyChanged
    {
        private DateTime _date;
        private string _titre;
        private string _urlBasDebit;
        private string _urlHautDebit;
        private string _urlHD;
        private bool _downloadComplete;
        private string _sousTitre;
        private int _width;
        private int _height;
        private int _size;
        private string _mediaImageUrl;
        private string _description;
        private double _dlProgress;
        private bool _downloadCancel;

        public Emission(string date, string heure, string titre,
            string urlBasDebit, string urlHautDebit, string urlHD,
            int size, int width, int height, string mediaImageUrl, string description,
            string sousTitre)
        {
            // The two strings are joined with a space and parsed with the current culture, so a
            // value that does not parse throws FormatException before any field is set.
            _date = DateTime.Parse(date + " " + heure);
            // Trim throws on null for the title, subtitle and the three URLs; mediaImageUrl and
            // description are stored as given. The title is not sanitized here, only later through
            // the property.
            _titre = titre.Trim();
            _sousTitre = sousTitre.Trim();
            _urlBasDebit = urlBasDebit.Trim();
            _urlHautDebit = urlHautDebit.Trim();
            _urlHD = urlHD.Trim();
            _size = size;
            _width = width;
            _height = height;
            _mediaImageUrl = mediaImageUrl;
            _description = description;
            _downloadCancel = false;
            _downloadComplete = false;
        }

        public DateTime Date
        {
            get { return _date; }
            set { this._date = value; }
        }
        public string Titre
        {
            get 
            {
                // On templace les caracteres interdits pour les noms de fichiers
                var illegalInFileName = new Regex(@"[\\\/:\*\?" + "\"" + @"<>|]");
                // The getter writes the cleaned title back into the field, so the first read also
                // changes the stored value. For example, "A/B: C?" becomes "A-B- C-".
                _titre = illegalInFileName.Replace(_titre, "-");

                return _titre; 
            }
            set 
            {
                // On templace les caracteres interdits pour les noms de fichiers
                var illegalInFileName = new Regex(@"[\\\/:\*\?" + "\"" + @"<>|]");
                value = illegalInFileName.Replace(value, "-");

                _titre = value; 
            }
        }
        public bool DownloadComplete
        {
            get { return _downloadComplete; }
            set { _downloadComplete = value; }
        }
        public string SousTitre
        {
            get { return _sousTitre; }
            set { _sousTitre = value; }
        }
        public string UrlBasDebit
        {
            get { return _urlBasDebit; }
            set { _urlBasDebit = value; }
        }
        public string UrlHautDebit
        {
            get { return _urlHautDebit; }
            set { _urlHautDebit = value; }
        }
        public string UrlHD
        {
            get { return _urlHD; }
            set { _urlHD = value; }
        }

        public int Width
        {
            get { return this._width; }
            set 
            { 
                this._width = value;

                OnPropertyChanged("Width");
            }
        }

        public int Height
        {
            get { return this._height; }
            set 
            { 
                this._height = value;

                OnPropertyChanged("Height");
            }
        }

        public int Size
        {
            get { return this._size; }
            set { 
                this._size = value; 
                
                this.OnPropertyChanged("Size"); 
            }
        }

        public override string ToString()
        {
            try
            {
                // ToShortDateString follows the current culture, so the separators may vary; any
                // "/" is replaced with "-" so the result can be used as a file name. Any exception
                // here gives an empty string.
                return this.Titre + "_" + this.Date.ToShortDateString().Replace("/", "-");
            }
            catch
            {
                return string.Empty;
            }
        }

        public bool GotABDUrl
        {
            // Only an exact empty string counts as missing, so a null set through UrlBasDebit
            // reads as present; the other two URL checks follow the same rule.
            get { return this._urlBasDebit != string.Empty; }
        }

        public bool GotAHDUrl
        {
            get { return this._urlHautDebit != string.Empty; }
        }

        public bool GotAHD4Url
        {
            get { return this._urlHD != string.Empty; }
        }

        public string MediaImageUrl
        {
            get { return this._mediaImageUrl; }
            set { this._mediaImageUrl = value; }
        }
        
        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        public double DlProgress
        {
            get { return this._dlProgress; }
            set { 
                this._dlProgress = value;

                OnPropertyChanged("DlProgress");
            }
        }

        public bool DownloadCancel
        {
            get { return this._downloadCancel; }
            set { 
                this._downloadCancel = value;

                OnPropertyChanged("DownloadCancel");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event field is read twice, so a handler removed on another thread between the check
        /// and the call can cause a NullReferenceException.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
