/*
 * Lets the user choose a programme from a combo box or type a search term, loads the matching
 * videos into a data grid through EmissionManager, and starts one RtmpDumpManager download per
 * selected row at the chosen quality. Each started manager is kept in flvProcessObjs. Its output
 * lines reach flvProcess_DataReceivedEvent, which writes size, resolution and progress into the
 * row's Emission and drops the manager from the list when the download completes, fails or is
 * cancelled. AutomaticBehaviour recomputes the buttons from that list, the grid selection and the
 * combo boxes, and most handlers call it after they change state. Closing asks for confirmation
 * while downloads remain, and Closed stops the processes still listed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using CanaillePlus.Business;
using CanaillePlus.API.RtmpDump;
using CanaillePlus.Properties;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Globalization;

namespace CanaillePlus
{
    public partial class WindowMainV2 : Window
    {
        /// <summary>
        /// These strings are both the quality combo box entries and the values StartProcess
        /// compares against. LoadTypeDebit adds them as HD, HAUT_DEBIT, BAS_DEBIT, giving indices
        /// 0, 1 and 2, which the fallback and the MP4/FLV choice in StartProcess rely on.
        /// </summary>
        private const String BAS_DEBIT = "Bas débit FLV";
        private const String HAUT_DEBIT = "Haut débit FLV";
        private const String HD = "HD MP4";

        /// <summary>
        /// Reused for every row StartProcess starts. The catch there uses it to stop a manager that
        /// failed before it was added to flvProcessObjs.
        /// </summary>
        private RtmpDumpManager flvProcess;
        private EmissionManager emissionManager;
        /// <summary>
        /// Lets the user drag the window by pressing the left mouse button on it. DragMove requires
        /// the left button to be down, which this event ensures.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Path from the last save dialog. btnOpenVideo opens it, and AutomaticBehaviour enables
        /// that button only when the file exists. It stays empty until the first dialog.
        /// </summary>
        private string outputFile = String.Empty;
        /// <summary>
        /// Collects every non-empty output line from all downloads, one per line.
        /// </summary>
        private string _message = String.Empty;
        /// <summary>
        /// Holds the RtmpDumpManager objects that have started and are not yet complete, failed or
        /// cancelled. Its count drives AutomaticBehaviour and the prompt on closing. The output
        /// handler changes it only through Dispatcher.Invoke, so every change runs on the UI
        /// thread.
        /// </summary>
        private ArrayList flvProcessObjs = new ArrayList();

        public WindowMainV2()
        {
            this.InitializeComponent();
            
        }

        /// <summary>
        /// LoadEmissions and LoadTypeDebit must run before AutomaticBehaviour, which reads
        /// cbxEmissions.SelectedValue. If any step throws, the later steps, including the version
        /// check, are skipped and only the message is shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                lblTitle.Content = Assembly.GetEntryAssembly().GetName().Name + " " + CanaillePlus.Properties.Resources.Version;
                this.LoadEmissions();
                this.LoadTypeDebit();
                this.AutomaticBehaviour();

                this.txtError.AppendText("1) Choisissez une émission dans la liste.");
                this.txtError.AppendText(Environment.NewLine);
                this.txtError.AppendText("2) Cliquez sur rechercher.");
                this.txtError.AppendText(Environment.NewLine);
                this.txtError.AppendText("3) Sélectionnez la/les vidéo(s) dans la liste.");
                this.txtError.AppendText(Environment.NewLine);
                this.txtError.AppendText("4) Cliquez sur télécharger ! :)");

                // Runs after the instructions are written. It swallows its own errors, so a failed
                // check leaves the window usable.
                this.CheckNewVersion();

            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Asks the user only when DetectNewVersion reports a newer version. On Yes, the address
        /// from GetUrlInFile is given as the FileName of a new process.
        /// </summary>
        private void CheckNewVersion()
        {
            try
            {
                if (DetectNewVersion.NewVersionExist())
                {
                    MessageBoxResult messageBoxResult = MessageBox.Show("Une nouvelle version de CanaillePlus est disponible." + "\n" + "Voulez-vous la télécharger ?", "Nouvelle version", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (MessageBoxResult.Yes == messageBoxResult)
                    {
                        Process launchUrl = new Process();

                        launchUrl.StartInfo.FileName = DetectNewVersion.GetUrlInFile();
                        launchUrl.Start();
                        // Close frees the Process object only; the launched program keeps running.
                        launchUrl.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recomputes the buttons, so choosing the empty entry disables the search button and
        /// choosing index 1 shows the search box.
        /// </summary>
        private void cbxEmissions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.AutomaticBehaviour();
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Does nothing unless the key is non-empty. The key is the search text for "Recherche
        /// -&gt;" or the programme name otherwise. ParamsManager turns it into the URL the new
        /// EmissionManager queries.
        /// </summary>
        private void btnLoadList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.GetSelectedEmissionKey()))
                {
                    // The finally block restores the cursor even when loading throws.
                    Mouse.OverrideCursor = Cursors.Wait;
                    this.txtError.Clear();

                    emissionManager = new EmissionManager(ParamsManager.GetSearchURL(this.GetSelectedEmissionKey()));
                    // removes all items except items in downloading
                    if (this.dataGrid.Items.Count > 0)
                    {
                        // Walking backwards keeps the indices of rows not yet visited valid after
                        // a removal. Rows at 0 (never started or cancelled) or 100 (finished) go.
                        // Rows in between keep showing their progress. The new results are
                        // appended after them without being compared to the kept rows.
                        for (int i = this.dataGrid.Items.Count - 1; i >= 0; i--)
                        {
                            Emission emission = (Emission)this.dataGrid.Items[i];
                            if (emission.DlProgress == 0 || emission.DlProgress == 100)
                            {
                                this.dataGrid.Items.Remove(emission);
                            }
                        }
                    }
                    foreach (Emission emission in emissionManager.GetEmissions())
                    {
                        this.dataGrid.Items.Add(emission);

                    }
                }
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Row details are shown only for a single selected row. With two or more rows selected
        /// they are collapsed to keep the grid compact.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.ctxEmision.IsEnabled = true;
                this.ctxEmision.Visibility = Visibility.Visible;
                this.AutomaticBehaviour();
                if (this.dataGrid.SelectedItems.Count > 1)
                {
                    this.dataGrid.RowDetailsVisibilityMode = Microsoft.Windows.Controls.DataGridRowDetailsVisibilityMode.Collapsed;
                }
                else
                {
                    this.dataGrid.RowDetailsVisibilityMode = Microsoft.Windows.Controls.DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                }
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// If StartProcess throws after starting some rows, the buttons are recomputed so Cancel
        /// reflects the managers already in the list.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.AutomaticBehaviour();
                this.StartProcess();
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
                this.AutomaticBehaviour();
            }
        }

        /// <summary>
        /// Starts one download per selected row, using the quality chosen in cbxTypeDebit. Any
        /// failure stops the failing row's process, if it was started and not yet listed, and
        /// rethrows, so the remaining selected rows are not processed.
        /// </summary>
        private void StartProcess()
        {
            foreach (Emission emission in this.dataGrid.SelectedItems)
            {
                try
                {
                    String url = String.Empty;

                    // Each goto returns here to re-read the combo box after a fallback has lowered
                    // it. HD falls back to haut débit, and haut débit falls back to bas débit. Bas
                    // débit throws instead of falling back, so the jumps always end. Example: with
                    // HD chosen and a row with no UrlHD but a UrlHautDebit, the index becomes 1
                    // and the second pass takes UrlHautDebit.
                    quality:
                    if (this.cbxTypeDebit.SelectedValue.Equals(BAS_DEBIT))
                    {
                        if (String.IsNullOrEmpty(emission.UrlBasDebit))
                        {
                            throw new Exception("'" + emission.ToString() + "'" + " n'est pas disponible en bas débit");
                        }
                        this.UpdateUI("'" + emission.ToString() + "'" + " est disponible en bas débit");
                        url = emission.UrlBasDebit;
                    }
                    else if (this.cbxTypeDebit.SelectedValue.Equals(HAUT_DEBIT))
                    {
                        if (String.IsNullOrEmpty(emission.UrlHautDebit))
                        {
                            this.UpdateUI("'" + emission.ToString() + "'" + " n'est pas disponible en haut débit, vérification en bas debit");
                            this.cbxTypeDebit.SelectedIndex = 2;
                            goto quality;
                        }
                        this.UpdateUI("'" + emission.ToString() + "'" + " est disponible en haut débit");
                        url = emission.UrlHautDebit;
                    }
                    else if (this.cbxTypeDebit.SelectedValue.Equals(HD))
                    {
                        if (String.IsNullOrEmpty(emission.UrlHD))
                        {
                            this.UpdateUI("'" + emission.ToString() + "'" + " n'est pas disponible en MP4, vérification en haut debit");
                            // Falling back moves the combo box down one entry and checks this row
                            // again, so the rows already started are not started twice. The rows
                            // after it keep the lower quality.
                            this.cbxTypeDebit.SelectedIndex = 1;
                            goto quality;
                        }
                        this.UpdateUI("'" + emission.ToString() + "'" + " est disponible en MP4");
                        url = emission.UrlHD;
                    }

                    // Reached with an empty url only when the selected value matches none of the
                    // three strings.
                    if (String.IsNullOrEmpty(url))
                    {
                        throw new Exception("URL de la vidéo incorrect");
                    }

                    // Index 0 is HD, so only HD gets the MP4 dialog. Because this test runs after
                    // any fallback, the extension follows the quality actually used.
                    if (this.cbxTypeDebit.SelectedIndex == 0)
                    {
                        this.outputFile = this.GetOutputFileMp4(emission);//MP4
                    }
                    else
                    {
                        this.outputFile = this.GetOutputFile(emission);//FLV
                    }

                    // The comparison is upper-cased, so ".flv" and ".FLV" both pass. A name ending
                    // in neither extension ends the whole loop with return. Rows already started
                    // keep running, and the remaining selected rows are not started.
                    if (!this.outputFile.ToUpper().EndsWith(".FLV") && !this.outputFile.ToUpper().EndsWith(".MP4"))
                    {
                        this.AutomaticBehaviour();
                        return;
                    }

                    if (String.IsNullOrEmpty(this.outputFile))
                    {
                        throw new Exception("Veuillez saisir le nom du fichier de sortie !");
                    }

                    // The handler is attached before Start, so it receives the process's output
                    // from the beginning.
                    this.flvProcess = new RtmpDumpManager(this.outputFile, url, emission);

                    this.flvProcess.DataReceivedEvent += new DataReceivedEventHandler(flvProcess_DataReceivedEvent);

                    this.flvProcess.Start();

                    // Cleared because the output handler forces progress to 0 while this flag is
                    // true. A row cancelled earlier and started again would otherwise show no
                    // progress.
                    this.flvProcess.CurrentEmission.DownloadCancel = false;

                    this.EnabledButton(this.btnCancel);
                    this.UpdateUI("Téléchargement en cours ...");
                    // the process is added to a list to managed several processus in order to cancel,exit...
                    this.flvProcessObjs.Add(this.flvProcess);
                }
                catch (Exception ex)
                {
                    // Only a manager that is not yet in the list is stopped here; listed ones keep
                    // running. The rethrow keeps the message and ends the loop over the remaining
                    // rows.
                    if (this.flvProcess != null && !this.flvProcessObjs.Contains(this.flvProcess))
                    {
                        this.flvProcess.Stop();
                    }
                    throw new Exception(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Starts in the saved download folder when it exists and offers only the FLV filter. The
        /// result of ShowDialog is ignored; StartProcess judges the returned name by its extension.
        /// </summary>
        private string GetOutputFile(Emission selectedEmission)
        {
            // Create SaveFileDialog
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            String downloadPath = Settings.Default.DownloadPath;
            if (Directory.Exists(downloadPath))
            {
                saveFileDialog.InitialDirectory = downloadPath;
            }

            // Set default file name and filter for file extension
            saveFileDialog.FileName = selectedEmission.ToString();
            saveFileDialog.Filter = "FLV (*.flv)|*.FLV";

            // Display SaveFileDialog by calling ShowDialog method
            saveFileDialog.ShowDialog();

            // Get the selected file name
            return saveFileDialog.FileName;
        }

        /// <summary>
        /// Same as GetOutputFile, with the MP4 filter used for the HD quality.
        /// </summary>
        private string GetOutputFileMp4(Emission selectedEmission)
        {
            // Create SaveFileDialog
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            String downloadPath = Settings.Default.DownloadPath;
            if (Directory.Exists(downloadPath))
            {
                saveFileDialog.InitialDirectory = downloadPath;
            }

            // Set default file name and filter for file extension
            saveFileDialog.FileName = selectedEmission.ToString();
            saveFileDialog.Filter = "MP4 (*.mp4)|*.MP4";

            // Display SaveFileDialog by calling ShowDialog method
            saveFileDialog.ShowDialog();

            // Get the selected file name
            return saveFileDialog.FileName;
        }

        /// <summary>
        /// Runs once for each output line of a download. The Emission is updated directly, while
        /// list changes and log text go through Dispatcher.Invoke so they run on the UI thread
        /// whatever thread raises the event.
        /// </summary>
        void flvProcess_DataReceivedEvent(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                RtmpDumpManager theProcess = sender as RtmpDumpManager;
                

                Emission currentEmission = theProcess.CurrentEmission;

                if (e.Data.Contains("width"))
                {
                    // rtmpdump writes these lines as "INFO:   width   320.00": the prefix and the
                    // keyword are removed and the number is read with a dot.
                    currentEmission.Width = (int)double.Parse(e.Data.Replace("INFO:", "").Replace("width", ""), CultureInfo.InvariantCulture);
                }
                if (e.Data.Contains("height"))
                {
                    currentEmission.Height = (int)double.Parse(e.Data.Replace("INFO:", "").Replace("height", ""), CultureInfo.InvariantCulture);
                }
                if (e.Data.Contains("filesize") && !e.Data.Contains("ERROR"))
                {
                    // The number is cast to int before both integer divisions by 1024. For
                    // example, "INFO:   filesize   52428800.00" gives 52428800, then 51200, then
                    // 50. Lines containing ERROR are skipped so an error message that mentions
                    // filesize is not parsed.
                    currentEmission.Size = (int)double.Parse(e.Data.Replace("INFO:", "").Replace("filesize", "").Trim(), CultureInfo.InvariantCulture) / 1024 / 1024;
                }

                if (e.Data.Contains("ERROR"))
                {
                    // an error occured while downloading ... good luck !
                    this.Dispatcher.Invoke(new SetTextHandler(this.UpdateUI), e.Data);
                    // remove process from array list, on the UI thread that also changes it
                    this.Dispatcher.Invoke(new Action<Emission>(this.cleanUpObjArray), currentEmission);
                }
                // Removing the manager first lets the "terminé :)" message below trigger
                // AutomaticBehaviour in UpdateUI against a list that no longer holds it. UpdateUI
                // keys on that exact text.
                if (e.Data.Contains("Download complete"))
                {
                    currentEmission.DownloadComplete = true;
                    this.Dispatcher.Invoke(new Action<object>(this.flvProcessObjs.Remove), theProcess);
                    this.Dispatcher.Invoke(new SetTextHandler(this.UpdateUI), "Téléchargement de '" + currentEmission.ToString() + "' terminé :)");
                }

                _message = _message + e.Data + "\n";
                // A cancelled row is held at 0, which also lets btnLoadList drop it on the next
                // search. Otherwise any line without "%" gives 0 from GetProgressValue.
                if (currentEmission.DownloadCancel)
                {
                    currentEmission.DlProgress = 0;
                }
                else
                {
                    currentEmission.DlProgress = this.GetProgressValue(e.Data);
                }

            }
        }

        /// <summary>
        /// Cancels each selected row that has a listed download. Rows without one are passed over
        /// by cleanUpObjArray.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Emission selectedEmission in this.dataGrid.SelectedItems)
                {
                    this.cleanUpObjArray(selectedEmission);
                }
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }
        /// <summary>
        /// Stops and unlists every manager whose Emission has the same ToString text as the item,
        /// so two rows with equal text are both cancelled. The list is walked backwards so RemoveAt
        /// does not skip entries. This method is called from the cancel button and, through
        /// Dispatcher.Invoke, from the output handler, so it always runs on the UI thread.
        /// </summary>
        private void cleanUpObjArray(Emission item)
        {
            int index = this.flvProcessObjs.Count - 1;
            while (index >= 0)
            {
                RtmpDumpManager process = this.flvProcessObjs[index] as RtmpDumpManager;
                if (process.CurrentEmission.ToString() == item.ToString())
                {
                    // A process that has already exited is not stopped again but is still unlisted
                    // and marked cancelled.
                    if (!process.p.HasExited)
                    {
                        process.Stop();
                    }

                    process.CurrentEmission.DownloadCancel = true;
                    this.flvProcessObjs.RemoveAt(index);
                    this.Dispatcher.Invoke(new SetTextHandler(this.UpdateUI), "Téléchargement de '" + process.CurrentEmission.ToString() + "' Annulé.");
                }
                --index;
            }
        }
        
        /// <summary>
        /// Shown modally, so the main window waits until the About window closes.
        /// </summary>
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowAbout about = new WindowAbout();
                about.ShowDialog();
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// When the saved download folder exists, its path is started as a process to open it.
        /// Otherwise the user picks a folder, and a chosen folder that exists is stored in the
        /// settings. The next click then opens it, and the save dialogs start there.
        /// </summary>
        private void btnOpenDirectory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Directory.Exists(Settings.Default.DownloadPath))
                {
                    Process launch = new Process();
                    launch.StartInfo.FileName = Settings.Default.DownloadPath;
                    launch.Start();
                    launch.Close();
                }
                else
                {
                    System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                    folderBrowserDialog.Description = "Choisissez votre répertoire de téléchargement.";
                    folderBrowserDialog.ShowDialog();
                    if (Directory.Exists(folderBrowserDialog.SelectedPath))
                    {
                        Settings.Default.DownloadPath = folderBrowserDialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Opens only the file from the most recent save dialog, and does nothing if that file does
        /// not exist.
        /// </summary>
        private void btnOpenVideo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(this.outputFile))
                {
                    Process process = new Process();
                    process.StartInfo.FileName = outputFile;
                    process.Start();
                    process.Close();
                }
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Closing the main window raises Window_Closing, which may ask for confirmation, and then
        /// Window_Closed.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.MainWindow.Close();

            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Asks for confirmation only while flvProcessObjs holds downloads. Answering No cancels
        /// the close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.flvProcessObjs.Count > 0)
            {
                MessageBoxResult messageBoxResult = MessageBox.Show("Des téléchargements sont en cours, voulez vous vraiment quitter ?", "Attention", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (MessageBoxResult.No == messageBoxResult)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Stops each listed process that is still running and empties the list, walking backwards
        /// so RemoveAt does not skip entries.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                for (int index = this.flvProcessObjs.Count - 1; index >= 0; --index)
                {
                    RtmpDumpManager process = this.flvProcessObjs[index] as RtmpDumpManager;
                    if (!process.p.HasExited)
                    {
                        process.Stop();
                    }
                    
                    this.flvProcessObjs.RemoveAt(index);
                    
                }
            }
            catch (Exception ex)
            {
                this.txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Appends one line to the log. Text containing ERROR also adds a failure line, and both
        /// that text and "terminé :)" recompute the buttons. If appending or recomputing throws,
        /// the catch writes the text and the exception message instead.
        /// </summary>
        private void UpdateUI(string s)
        {
            try
            {
                if (s.Contains("ERROR"))// an error occured
                {
                    this.txtError.AppendText(s + Environment.NewLine);
                    this.txtError.AppendText("Erreur de Téléchargement :( !" + Environment.NewLine);
                    this.txtError.ScrollToEnd();

                    this.AutomaticBehaviour();
                }
                else
                {
                    this.txtError.AppendText(s + Environment.NewLine);
                    this.txtError.ScrollToEnd();
                }

                if (s.Contains("terminé :)"))
                {
                    this.AutomaticBehaviour();
                }
            }
            catch (Exception ex)
            {
                this.txtError.AppendText(s);
                this.txtError.AppendText(Environment.NewLine);
                this.txtError.AppendText(ex.Message);
                this.txtError.ScrollToEnd();
            }
        }

        /// <summary>
        /// This reads the percentage between the first "(" and the first "%". For example, "...
        /// (12.5%)" gives 12.5, read with a dot whatever the culture. Values below
        /// 1 are raised to 1, so a started download never shows the 0 that means "not downloading".
        /// </summary>
        private double GetProgressValue(string m)
        {
            try
            {
                double result = 0;
                if (m.Contains("%"))
                {
                    int index1 = m.IndexOf("(");
                    int index2 = m.IndexOf("%");

                    // The length index2 - index1 - 1 takes only the characters between "(" and
                    // "%". When there is no "(", index1 is -1 and the whole text before "%" is
                    // parsed, and a parse failure is rethrown.
                    string progress = m.Substring(index1 + 1, index2 - index1 - 1);
                    result = double.Parse(progress, CultureInfo.InvariantCulture);
                    if (result < 1)
                    {
                        result = 1;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Rethrown with the same message and the original as inner exception, so the error
                // leaves the output handler.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Entry 0 is the empty string, meaning no programme is chosen. Entry 1 is "Recherche
        /// -&gt;", which shows the search box. The rest are ComboBoxItems with the programme name
        /// as Content and its value as Tag.
        /// </summary>
        private void LoadEmissions()
        {
            this.cbxEmissions.Items.Clear();

            this.cbxEmissions.Items.Add(String.Empty);
            this.cbxEmissions.Items.Add("Recherche ->");

            foreach (KeyValuePair<string, string> emission in ParamsManager.GetEmissions())
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = emission.Key;
                item.Tag = emission.Value;
                this.cbxEmissions.Items.Add(item);
            }

            // There are always at least the two fixed entries, so the empty entry is selected at
            // start.
            if (this.cbxEmissions.Items.Count > 0)
            {
                this.cbxEmissions.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns the Tag, which holds the value from ParamsManager.GetEmissions, of the selected
        /// programme. The empty entry gives an empty string.
        /// </summary>
        private string GetSelectedEmissionValue()
        {
            string result = string.Empty;

            // (record 0+1 is empty + title)
            if (!string.IsNullOrEmpty(this.cbxEmissions.SelectedValue.ToString()))
            {
                result = ((ComboBoxItem)this.cbxEmissions.SelectedItem).Tag.ToString();
            }

            return result;
        }

        /// <summary>
        /// Index 1 yields the search box text; the empty entry yields an empty string. Any other
        /// entry yields its Content, the name btnLoadList passes to ParamsManager.GetSearchURL.
        /// </summary>
        private string GetSelectedEmissionKey()
        {
            string result = string.Empty;
            if (this.cbxEmissions.SelectedIndex == 1)
            {
                result = this.tbxRecherche.Text;
            }
            else if (!string.IsNullOrEmpty(this.cbxEmissions.SelectedValue.ToString()))
            {
                result = ((ComboBoxItem)this.cbxEmissions.SelectedItem).Content.ToString();
            }

            return result;
        }

        /// <summary>
        /// HD is added first, at index 0, and selected by default. StartProcess's fallbacks rely on
        /// HAUT_DEBIT at 1 and BAS_DEBIT at 2.
        /// </summary>
        private void LoadTypeDebit()
        {
            this.cbxTypeDebit.Items.Clear();

            this.cbxTypeDebit.Items.Add(HD);
            this.cbxTypeDebit.Items.Add(HAUT_DEBIT);
            this.cbxTypeDebit.Items.Add(BAS_DEBIT);

            if (this.cbxTypeDebit.Items.Count > 0)
            {
                this.cbxTypeDebit.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// While any download is listed, only Cancel is enabled and the other buttons and the
        /// search box keep their state. For example, choosing "Recherche -&gt;" during a download
        /// does not show the search box until the list empties. The open-video button is always
        /// recomputed from whether outputFile exists.
        /// </summary>
        private void AutomaticBehaviour()
        {
            if (this.flvProcessObjs.Count > 0)
            {
                this.EnabledButton(this.btnCancel);
            }
            else
            {
                if (this.dataGrid.SelectedItems.Count > 0)
                {
                    this.EnabledButton(this.btnStart);
                }
                else
                {
                    this.DisabledButton(this.btnStart);
                }

                if (string.IsNullOrEmpty(this.cbxEmissions.SelectedValue.ToString()))
                {
                    this.DisabledButton(this.btnLoadList);
                }
                else
                {
                    this.EnabledButton(this.btnLoadList);
                }

                this.DisabledButton(this.btnCancel);

                if (this.cbxEmissions.SelectedIndex == 1)
                {
                    this.tbxRecherche.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tbxRecherche.Visibility = Visibility.Collapsed;
                }
            }

            if (File.Exists(this.outputFile))
            {
                this.EnabledButton(this.btnOpenVideo);
            }
            else
            {
                this.DisabledButton(this.btnOpenVideo);
            }
        }

        /// <summary>
        /// Assumes the button's content is a StackPanel whose first child is an Image, and dims
        /// that image to half opacity. Any other content makes the cast throw.
        /// </summary>
        private void DisabledButton(Button b)
        {
            b.IsEnabled = false;
            StackPanel sp = (StackPanel)b.Content;
            Image img = (Image)sp.Children[0];
            img.Opacity = 0.5;
        }

        /// <summary>
        /// Same layout assumption as DisabledButton. Full opacity marks the button as usable.
        /// </summary>
        private void EnabledButton(Button b)
        {
            b.IsEnabled = true;
            StackPanel sp = (StackPanel)b.Content;
            Image img = (Image)sp.Children[0];
            img.Opacity = 1;
        }

        /// <summary>
        /// Matches UpdateUI so it can be passed to Dispatcher.Invoke with one string argument.
        /// </summary>
        private delegate void SetTextHandler(string s);


        private void btMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between Maximized and Normal. Any state other than Normal, including Minimized,
        /// goes back to Normal.
        /// </summary>
        private void btMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
                return;
            }
            this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Emptying the clipboard first lets each copy action build a fresh list. Each selected
        /// row's URL for the chosen quality is appended on its own line. For example, rows with
        /// URLs a and b give "a\r\nb". If the first row's URL is empty, the clipboard stays empty
        /// and the next URL is set without a leading line break.
        /// </summary>
        private void ctxEmissionHandler(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(string.Empty);
            // Download from the context menu goes through the download button's handler: the same
            // quality selection, fallback rules and error display.
            if (e.Source == this.DOWNLOAD)
            {
                this.btnStart_Click(sender, e);
                return;
            }
            foreach (Emission emission in this.dataGrid.SelectedItems)
            {
                if (e.Source == this.HDMP4)
                {
                    if (System.Windows.Clipboard.GetText() == string.Empty)
                    {
                        System.Windows.Clipboard.SetText(emission.UrlHD);
                    }
                    else if (emission.UrlHD != string.Empty)
                    {
                        System.Windows.Clipboard.SetText(System.Windows.Clipboard.GetText() + "\r\n" + emission.UrlHD);
                    }
                }
                else if (e.Source == this.HDFLV)
                {
                    if (Clipboard.GetText() == string.Empty)
                    {
                        Clipboard.SetText(emission.UrlHautDebit);
                    }
                    else if (emission.UrlHautDebit != string.Empty)
                    {
                        Clipboard.SetText(Clipboard.GetText() + "\r\n" + emission.UrlHautDebit);
                    }
                }
                else if (e.Source == this.BDFLV)
                {
                    if (Clipboard.GetText() == string.Empty)
                    {
                        Clipboard.SetText(emission.UrlBasDebit);
                    }
                    else if (emission.UrlBasDebit != string.Empty)
                    {
                        Clipboard.SetText(Clipboard.GetText() + "\r\n" + emission.UrlBasDebit);
                    }
                }
            }
        }

        /// <summary>
        /// Quits through btnExit_Click, so the same closing prompt and cleanup apply.
        /// </summary>
        private void btQuit_Click(object sender, RoutedEventArgs e)
        {
            this.btnExit_Click(sender, e);
        }
    }
}
