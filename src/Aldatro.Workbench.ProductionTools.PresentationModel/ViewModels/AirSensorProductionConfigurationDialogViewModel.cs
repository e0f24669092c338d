/*
 * Backs a dialog that edits an air sensor production configuration, held as the base class's
 * Model. Command handlers open child dialogs through DialogServices, write accepted results into
 * Model, and then rebuild the bindable lists (ArticleNumbers, CustomInputDataHeaders,
 * CustomInputDataRowsTable) from it. The model is the source of truth, and those lists are only
 * views of it. Custom input rows line up with the headers by position: column i of every row
 * belongs to header i, so each header edit also changes the rows. Import replaces the whole model
 * and rebuilds all three views, while passwords are stored encrypted and decrypted on read.
 */
namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using Common.PresentationModel.ViewModels;

    using Model;

    /// <summary>
    /// Exported for MEF composition; with NonShared, every import gets its own instance rather than
    /// a shared one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionConfigurationDialogViewModel : DialogViewModelBase<AirSensorProductionConfiguration>
    {
        /// <summary>
        /// Titles passed through to the article editor dialog when an article of the default format
        /// is added or edited.
        /// </summary>
        private readonly List<string> testThresholdTitles;
        /// <summary>
        /// Called with the chosen file path and a fresh empty configuration; it returns the loaded
        /// configuration, or null when nothing should replace the current model.
        /// </summary>
        private readonly Func<string, AirSensorProductionConfiguration, AirSensorProductionConfiguration> onImportConfiguration;
        /// <summary>
        /// Called with the chosen file path and the current model to write it out.
        /// </summary>
        private readonly Action<string, AirSensorProductionConfiguration> onExportConfiguration;

        /// <summary>
        /// Row index in CustomInputDataRowsTable, with -1 meaning no selection. The table is built
        /// in the same order as Model.CustomInputDataConfiguration.Rows, so this index also
        /// addresses the model's row list.
        /// </summary>
        private int selectedCustomInputDataTableIndex;
        private string selectedConfiguration;
        private string selectedArticleNumber;
        private string selectedCustomInputDataHeader;

        /// <summary>
        /// Section names shown in the dialog's navigation; the first entry, "General", becomes the
        /// initial selection in the constructor.
        /// </summary>
        public List<string> ConfigurationSections { get; } = new List<string>();

        public ObservableCollection<string> ArticleNumbers { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> CustomInputDataHeaders { get; } = new ObservableCollection<string>();

        /// <summary>
        /// The order of steps matters: each view list is filled from the model before its first
        /// entry is picked as the selection, and CustomInputDataRowsTable is given an empty table
        /// before the rebuild, so it is never null even when the model has no rows.
        /// </summary>
        public AirSensorProductionConfigurationDialogViewModel(
            AirSensorProductionConfiguration model,
            Func<string, AirSensorProductionConfiguration, AirSensorProductionConfiguration> onImportConfiguration,
            Action<string, AirSensorProductionConfiguration> onExportConfiguration,
            string buildConfigTitle,
            double touchTestThreshold,
            int signalTestThreshold,
            List<string> testThresholdTitles)
            : base(model, "Production Configuration")
        {
            // Ten sections in a fixed display order.
            this.ConfigurationSections.Add("General");
            this.ConfigurationSections.Add("Firmware");
            this.ConfigurationSections.Add("Serial Numbers");
            this.ConfigurationSections.Add("Article Numbers");
            this.ConfigurationSections.Add("External Signaling");
            this.ConfigurationSections.Add("Label Printer");
            this.ConfigurationSections.Add("Test Result Data");
            this.ConfigurationSections.Add("Database");
            this.ConfigurationSections.Add("ABB Web Interface");
            this.ConfigurationSections.Add("Custom Input Data");

            this.onImportConfiguration = onImportConfiguration;
            this.onExportConfiguration = onExportConfiguration;

            this.BuildConfigTitle = buildConfigTitle;

            this.TouchTestThreshold = touchTestThreshold;
            this.SignalTestThreshold = signalTestThreshold;
            this.testThresholdTitles = testThresholdTitles;

            // Must run before the next line, otherwise ArticleNumbers is still empty and nothing
            // would be selected.
            this.UpdateArticles();
            
            this.SelectedArticleNumber = this.ArticleNumbers?.FirstOrDefault();

            this.AddArticleNumberCommand = this.CreateAsyncCommand(this.OnAddArticleNumberPressed);
            this.EditArticleNumberCommand = this.CreateAsyncCommand(this.OnEditArticleNumberPressed);
            this.RemoveArticleNumberCommand = this.CreateCommand(this.OnRemoveArticleNumberPressed);

            this.UpdateCustomInputDataHeaders();
            this.SelectedCustomInputDataHeader = this.CustomInputDataHeaders?.FirstOrDefault();

            this.AddCustomInputDataHeaderCommand = this.CreateAsyncCommand(this.OnAddCustomInputDataHeaderPressed);
            this.EditCustomInputDataHeaderCommand = this.CreateAsyncCommand(this.OnEditCustomInputDataHeaderPressed);
            this.RemoveCustomInputDataHeaderCommand = this.CreateCommand(this.OnRemoveCustomInputDataHeaderPressed);

            // UpdateCustomInputDataRowTable returns early when Rows is null, so this empty table
            // is what the view binds to in that case.
            this.CustomInputDataRowsTable = new DataTable();
            this.UpdateCustomInputDataRowTable();

            // The three row commands share CanModifyCustomInputDataRows, so rows can be added,
            // edited or removed only once at least one header exists.
            this.AddCustomInputDataRowCommand = this.CreateAsyncCommand(this.OnAddCustomInputDataRowPressed, this.CanModifyCustomInputDataRows);
            this.EditCustomInputDataRowCommand = this.CreateAsyncCommand(this.OnEditCustomInputDataRowPressed, this.CanModifyCustomInputDataRows);
            this.RemoveCustomInputDataRowCommand = this.CreateCommand(this.OnRemoveCustomInputDataRowPressed, this.CanModifyCustomInputDataRows);

            this.SelectedConfiguration = this.ConfigurationSections.First();
            this.ExportConfigurationCommand = this.CreateAsyncCommand(this.OnExportConfigurationPressed);
            this.ImportConfigurationCommand = this.CreateAsyncCommand(this.OnImportConfigurationPressed);
            this.ModifyDatabaseInsertCommand = this.CreateAsyncCommand(this.OnModifyDatabaseInsertPressed);
            this.EditSensorSizesCommand = this.CreateAsyncCommand(this.OnEditSensorSizesPressed);
        }

        /// <summary>
        /// Lists every ProductSerialNumberFormat value, enumerated again on each read, for a
        /// selection control.
        /// </summary>
        public IEnumerable<ProductSerialNumberFormat> ProductSerialNumberFormats => Enum.GetValues(typeof(ProductSerialNumberFormat)).Cast<ProductSerialNumberFormat>();

        public string BuildConfigTitle { get; }

        public double TouchTestThreshold { get; }

        public int SignalTestThreshold { get; }

        public ICommand AddArticleNumberCommand { get; }

        public ICommand EditArticleNumberCommand { get; }

        public ICommand RemoveArticleNumberCommand { get; }

        public ICommand ExportConfigurationCommand { get; }

        public ICommand ImportConfigurationCommand { get; }

        public ICommand ModifyDatabaseInsertCommand { get; }

        public ICommand AddCustomInputDataHeaderCommand { get; }

        public ICommand EditCustomInputDataHeaderCommand { get; }

        public ICommand RemoveCustomInputDataHeaderCommand { get; }

        public ICommand AddCustomInputDataRowCommand { get; }

        public ICommand EditCustomInputDataRowCommand { get; }

        public ICommand RemoveCustomInputDataRowCommand { get; }

        public ICommand EditSensorSizesCommand { get; }

        /// <summary>
        /// Replaced by a new instance on each rebuild instead of being cleared, so bindings pick up
        /// the change through the property notification.
        /// </summary>
        public DataTable CustomInputDataRowsTable { get; set; }

        public int SelectedCustomInputDataTableIndex
        {
            get => this.selectedCustomInputDataTableIndex;

            set
            {
                this.selectedCustomInputDataTableIndex = value;
                this.NotifyPropertyChanged(nameof(this.SelectedCustomInputDataTableIndex));
            }
        }

        /// <summary>
        /// The plain password is never kept; the model holds only the byte array returned by the
        /// encryption helper.
        /// </summary>
        public void SetAbbWebInterfaceUserPassword(string password)
        {
            this.Model.AbbWebInterfaceConfiguration.UserPassword = AirSensorProductionTestCryptographyHelper.EncryptStringToBytes_Aes(password);
        }

        public void SetDatabaseUserPassword(string password)
        {
            this.Model.DatabaseConfiguration.UserPassword = AirSensorProductionTestCryptographyHelper.EncryptStringToBytes_Aes(password);
        }

        public void SetTestResultDataPassword(string password)
        {
            this.Model.TestResultDataConfiguration.UserPassword = AirSensorProductionTestCryptographyHelper.EncryptStringToBytes_Aes(password);
        }

        /// <summary>
        /// A null or zero-length stored value yields String.Empty without calling the decryption
        /// helper; otherwise the stored bytes are decrypted back to text.
        /// </summary>
        public string GetAbbWebInterfaceUserPassword()
        {
            string ret = String.Empty;

            if (this.Model.AbbWebInterfaceConfiguration.UserPassword != null && this.Model.AbbWebInterfaceConfiguration.UserPassword.Length > 0)
            {
                ret = AirSensorProductionTestCryptographyHelper.DecryptStringFromBytes_Aes(this.Model.AbbWebInterfaceConfiguration.UserPassword);
            }

            return ret;
        }

        /// <summary>
        /// Same rule as the web interface password: an empty or missing value gives String.Empty,
        /// anything else is decrypted.
        /// </summary>
        public string GetDatabaseUserPassword()
        {
            string ret = String.Empty;

            if (this.Model.DatabaseConfiguration.UserPassword != null && this.Model.DatabaseConfiguration.UserPassword.Length > 0)
            {
                ret = AirSensorProductionTestCryptographyHelper.DecryptStringFromBytes_Aes(this.Model.DatabaseConfiguration.UserPassword);
            }

            return ret;
        }

        /// <summary>
        /// Same rule as the other getters, applied to the test result data password.
        /// </summary>
        public string GetTestResultDataPassword()
        {
            string ret = String.Empty;

            if (this.Model.TestResultDataConfiguration.UserPassword != null && this.Model.TestResultDataConfiguration.UserPassword.Length > 0)
            {
                ret = AirSensorProductionTestCryptographyHelper.DecryptStringFromBytes_Aes(this.Model.TestResultDataConfiguration.UserPassword);
            }

            return ret;
        }

        public string SelectedArticleNumber
        {
            get => this.selectedArticleNumber;

            set
            {
                this.selectedArticleNumber = value;
                this.NotifyPropertyChanged(nameof(this.SelectedArticleNumber));
            }
        }

        public string SelectedCustomInputDataHeader
        {
            get => this.selectedCustomInputDataHeader;

            set
            {
                this.selectedCustomInputDataHeader = value;
                this.NotifyPropertyChanged(nameof(this.SelectedCustomInputDataHeader));
            }
        }

        public string SelectedConfiguration
        {
            get => this.selectedConfiguration;

            set
            {
                this.selectedConfiguration = value;
                this.NotifyPropertyChanged(nameof(this.SelectedConfiguration));
            }
        }

        /// <summary>
        /// Both null-conditional steps collapse to a null count when the configuration or its
        /// headers are missing, and null &gt; 0 is false, so the commands are disabled in those
        /// cases as well as for an empty header list.
        /// </summary>
        private bool CanModifyCustomInputDataRows()
        {
            return this.Model.CustomInputDataConfiguration?.Headers?.Count > 0;
        }

        /// <summary>
        /// Rebuilds the visible article list from the model's article names in list order. When the
        /// model's list is null, the method returns before clearing, so ArticleNumbers keeps
        /// whatever it held before.
        /// </summary>
        private void UpdateArticles()
        {
            if (this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers == null)
            {
                return;
            }

            this.ArticleNumbers.Clear();
            this.ArticleNumbers.AddRange(this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers?.Select(a => a.Name).ToList());
            this.NotifyPropertyChanged(nameof(this.ArticleNumbers));
        }

        /// <summary>
        /// Rebuilds the header list from the model, then refreshes command state so the row
        /// commands re-evaluate CanModifyCustomInputDataRows. A null header list leaves the current
        /// entries untouched.
        /// </summary>
        private void UpdateCustomInputDataHeaders()
        {
            if (this.Model.CustomInputDataConfiguration.Headers == null)
            {
                return;
            }

            this.CustomInputDataHeaders.Clear();
            this.CustomInputDataHeaders.AddRange(this.Model.CustomInputDataConfiguration.Headers?.ToList());
            this.NotifyPropertyChanged(nameof(this.CustomInputDataHeaders));
            this.UpdateCommands();
        }

        /// <summary>
        /// A cancelled or empty file selection ends the command without touching the model.
        /// </summary>
        private async Task OnImportConfigurationPressed()
        {
            string file = await this.DialogServices.ShowOpenFileDialog("Configuration CFG|*.cfg", null, ".cfg");

            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            AirSensorProductionConfiguration config = new AirSensorProductionConfiguration();

            config = this.onImportConfiguration.Invoke(file, config);

            // A null result from the import callback keeps the current model. On success all three
            // views are rebuilt, because they are copies of the old model's data.
            if (config != null)
            {
                this.Model = config;
                this.UpdateArticles();
                this.UpdateCustomInputDataHeaders();
                this.UpdateCustomInputDataRowTable();
            }
        }

        private async Task OnExportConfigurationPressed()
        {
            string file = await this.DialogServices.ShowSaveFileDialog("Configuration CFG|*.cfg", null, ".cfg");

            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            this.onExportConfiguration.Invoke(file, this.Model);
        }

        /// <summary>
        /// Two dialogs run in sequence: the first picks the article format, and the second, chosen
        /// by that format, edits the new article. Cancelling either one discards the article.
        /// </summary>
        private async Task OnAddArticleNumberPressed()
        {
            AirSensorProductionArticleNumber article = new AirSensorProductionArticleNumber();

            AirSensorProductionArticleFormatDialogViewModel formatDialog = new AirSensorProductionArticleFormatDialogViewModel(article);

            if (!await this.DialogServices.ShowDialog(formatDialog, null))
            {
                return;
            }

            article.Format = formatDialog.SelectedFormat;

            DialogViewModelBase<AirSensorProductionArticleNumber> dialog;

            // Any format other than the explicitly listed bar case falls through to the sensor
            // article dialog, which also needs the threshold titles and the firmware sensor sizes.
            switch (article.Format)
            {
                case ArticleNumberFormat.AirBar:
                    dialog = new AirSensorProductionAddAirBarArticleDialogViewModel(article, this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers);
                    break;
                case ArticleNumberFormat.AirSensor:
                default:
                    dialog = new AirSensorProductionAddAirSensorArticleDialogViewModel(article, this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers, this.testThresholdTitles, this.Model.FirmwareConfiguration.SensorSizes);
                    break;
            }

            // Creates the list lazily so the Add below has a target when the configuration had no
            // articles yet.
            if (this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers == null)
            {
                this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers = new List<AirSensorProductionArticleNumber>();
            }

            using (dialog)
            {
                if (!await this.DialogServices.ShowDialog(dialog, null))
                {
                    return;
                }

                // An article with an empty name, or with a name that already exists, is dropped
                // silently. The comparison is an exact, case-sensitive string Equals, so for
                // example "A1" and "a1" count as different names.
                if (string.IsNullOrEmpty(article.Name) || this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.Any(a => a.Name.Equals(article.Name)))
                {
                    return;
                }

                this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.Add(article);
                this.UpdateArticles();
            }
        }

        /// <summary>
        /// Articles are found by name, so names are treated as unique keys; if several share a
        /// name, only the first is edited.
        /// </summary>
        private async Task OnEditArticleNumberPressed()
        {
            if (string.IsNullOrEmpty(this.selectedArticleNumber))
            {
                return;
            }

            AirSensorProductionArticleNumber originalArticle = this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.FirstOrDefault(a => a.Name == this.selectedArticleNumber);

            if (originalArticle == null)
            {
                return;
            }

            // The dialog edits a deep copy, so cancelling or a rejected name leaves the stored
            // article exactly as it was.
            AirSensorProductionArticleNumber article = originalArticle.DeepCopy();

            DialogViewModelBase<AirSensorProductionArticleNumber> dialog;

            switch (article.Format)
            {
                case ArticleNumberFormat.AirBar:
                    dialog = new AirSensorProductionAddAirBarArticleDialogViewModel(article, this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers);
                    break;
                case ArticleNumberFormat.AirSensor:
                default:
                    dialog = new AirSensorProductionAddAirSensorArticleDialogViewModel(article, this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers, this.testThresholdTitles, this.Model.FirmwareConfiguration.SensorSizes);
                    break;
            }

            using (dialog)
            {
                if (!await this.DialogServices.ShowDialog(dialog, null))
                {
                    return;
                }

                // A rename is accepted only if no existing article already has the new name.
                // Keeping the same name passes, because the name check is skipped when the name is
                // unchanged.
                if (string.IsNullOrEmpty(article.Name) || (!article.Name.Equals(originalArticle.Name) && this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.Any(a => a.Name.Equals(article.Name))))
                {
                    return;
                }

                // The edited copy replaces the original at the same position, so the list order,
                // and with it the displayed order, is kept.
                int index = this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.IndexOf(originalArticle);
                this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.RemoveAt(index);
                this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.Insert(index, article);
                this.UpdateArticles();
            }
        }

        /// <summary>
        /// Removes the first article whose name matches the current selection; an empty selection
        /// or a name no longer in the model does nothing.
        /// </summary>
        private void OnRemoveArticleNumberPressed()
        {
            if (string.IsNullOrEmpty(this.selectedArticleNumber))
            {
                return;
            }

            AirSensorProductionArticleNumber article = this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.FirstOrDefault(a => a.Name == this.selectedArticleNumber);

            if (article == null)
            {
                return;
            }

            this.Model.ArticleNumbersConfiguration.AirSensorProductionArticleNumbers.Remove(article);
            this.UpdateArticles();
        }

        /// <summary>
        /// New headers are appended at the end. Both model lists are created on demand so the steps
        /// below can rely on them.
        /// </summary>
        private async Task OnAddCustomInputDataHeaderPressed()
        {
            using (AirSensorProductionEditCustomInputElementDialogViewModel dialog = new AirSensorProductionEditCustomInputElementDialogViewModel())
            {
                if (!await this.DialogServices.ShowDialog(dialog, null))
                {
                    return;
                }

                if (this.Model.CustomInputDataConfiguration.Headers == null)
                {
                    this.Model.CustomInputDataConfiguration.Headers = new List<string>();
                }

                if (this.Model.CustomInputDataConfiguration.Rows == null)
                {
                    this.Model.CustomInputDataConfiguration.Rows = new List<AirSensorProductionCustomInputDataRow>();
                }

                // Empty names and exact duplicates are dropped silently; unique headers are
                // required because they become DataTable column names.
                if (string.IsNullOrEmpty(dialog.Name) || this.Model.CustomInputDataConfiguration.Headers.Any(h => h.Equals(dialog.Name)))
                {
                    return;
                }

                this.Model.CustomInputDataConfiguration.Headers.Add(dialog.Name);

                // For every existing row we need add a new column
                foreach (AirSensorProductionCustomInputDataRow row in this.Model.CustomInputDataConfiguration.Rows)
                {
                    row.Columns.Add(new AirSensorProductionCustomInputDataColumn());
                }

                this.UpdateCustomInputDataHeaders();
                this.UpdateCustomInputDataRowTable();
            }
        }

        private async Task OnEditCustomInputDataHeaderPressed()
        {
            if (string.IsNullOrEmpty(this.selectedCustomInputDataHeader))
            {
                return;
            }

            // Yields the header text equal to the selection, or null when it is no longer in the
            // model.
            string originalHeader = this.Model.CustomInputDataConfiguration.Headers.FirstOrDefault(a => a == this.selectedCustomInputDataHeader);

            if (originalHeader == null)
            {
                return;
            }

            using (AirSensorProductionEditCustomInputElementDialogViewModel dialog = new AirSensorProductionEditCustomInputElementDialogViewModel())
            {
                dialog.Name = originalHeader;

                if (!await this.DialogServices.ShowDialog(dialog, null))
                {
                    return;
                }

                // The new name is rejected if it is empty or equal to any existing header.
                if (string.IsNullOrEmpty(dialog.Name) || this.Model.CustomInputDataConfiguration.Headers.Any(h => h.Equals(dialog.Name)))
                {
                    return;
                }

                // Replacing the header at the same index keeps every row's columns valid, because
                // rows hold values by position and do not store the header text.
                int index = this.Model.CustomInputDataConfiguration.Headers.IndexOf(originalHeader);
                this.Model.CustomInputDataConfiguration.Headers.RemoveAt(index);
                this.Model.CustomInputDataConfiguration.Headers.Insert(index, dialog.Name);

                this.UpdateCustomInputDataHeaders();
                this.UpdateCustomInputDataRowTable();
            }
        }

        private void OnRemoveCustomInputDataHeaderPressed()
        {
            if (string.IsNullOrEmpty(this.selectedCustomInputDataHeader))
            {
                return;
            }

            string header = this.Model.CustomInputDataConfiguration.Headers.FirstOrDefault(a => a == this.selectedCustomInputDataHeader);

            if (header == null)
            {
                return;
            }

            // The header's position decides which column is removed from every row.
            int index = this.Model.CustomInputDataConfiguration.Headers.IndexOf(header);

            if (index == -1)
            {
                return;
            }

            this.Model.CustomInputDataConfiguration.Headers.Remove(header);

            // With headers [A, B, C], removing B (index 1) turns a row [x, y, z] into [x, z]. The
            // bounds check skips rows that are too short to have that column.
            foreach (AirSensorProductionCustomInputDataRow row in this.Model.CustomInputDataConfiguration.Rows)
            {
                if (index < row.Columns.Count)
                {
                    row.Columns.RemoveAt(index);
                }
            }

            this.UpdateCustomInputDataHeaders();
            this.UpdateCustomInputDataRowTable();
        }

        private async Task OnAddCustomInputDataRowPressed()
        {
            AirSensorProductionCustomInputDataRow row = new AirSensorProductionCustomInputDataRow();

            // The dialog receives the current headers so it can build one column editor per
            // header.
            using (AirSensorProductionAddCustomInputDataRowDialogViewModel dialog =
                new AirSensorProductionAddCustomInputDataRowDialogViewModel(row, this.Model.CustomInputDataConfiguration.Headers))
            {
                if (!await this.DialogServices.ShowDialog(dialog, null))
                {
                    return;
                }

                // The row's values are taken from the dialog's column view models in their order,
                // which is expected to match the header order.
                row.Columns = dialog.ColumnViewModels.Select(c => c.Column).ToList();

                // Created on demand, since a configuration can have headers but no row list yet.
                if (this.Model.CustomInputDataConfiguration.Rows == null)
                {
                    this.Model.CustomInputDataConfiguration.Rows = new List<AirSensorProductionCustomInputDataRow>();
                }

                this.Model.CustomInputDataConfiguration.Rows.Add(row);
                this.UpdateCustomInputDataRowTable();
            }
        }

        private async Task OnEditCustomInputDataRowPressed()
        {
            // The selected table index maps directly onto Model Rows, because the table is built
            // in the same order.
            int index = this.selectedCustomInputDataTableIndex;

            if (index == -1)
            {
                return;
            }

            AirSensorProductionCustomInputDataRow originalRow = this.Model.CustomInputDataConfiguration.Rows[index];

            if (originalRow == null)
            {
                return;
            }

            // Edits a deep copy, so a cancelled dialog leaves the stored row untouched.
            AirSensorProductionCustomInputDataRow row = originalRow.DeepCopy();
            using (AirSensorProductionAddCustomInputDataRowDialogViewModel dialog =
                new AirSensorProductionAddCustomInputDataRowDialogViewModel(row, this.Model.CustomInputDataConfiguration.Headers))
            {
                if (!await this.DialogServices.ShowDialog(dialog, null))
                {
                    return;
                }

                row.Columns = dialog.ColumnViewModels.Select(c => c.Column).ToList();

                // The edited row goes back into the same position, keeping the table order and the
                // selection index meaningful.
                this.Model.CustomInputDataConfiguration.Rows.RemoveAt(index);
                this.Model.CustomInputDataConfiguration.Rows.Insert(index, row);
                this.UpdateCustomInputDataRowTable();
            }
        }

        /// <summary>
        /// Removes the model row at the selected table index, then rebuilds the table so the view
        /// and the model stay in step.
        /// </summary>
        private void OnRemoveCustomInputDataRowPressed()
        {
            if (this.selectedCustomInputDataTableIndex == -1)
            {
                return;
            }

            this.Model.CustomInputDataConfiguration.Rows.RemoveAt(this.selectedCustomInputDataTableIndex);

            this.UpdateCustomInputDataRowTable();
        }

        /// <summary>
        /// Builds a fresh table with one string column per header, then adds each model row's
        /// column values positionally as one table row.
        /// </summary>
        private void UpdateCustomInputDataRowTable()
        {
            if (this.Model.CustomInputDataConfiguration.Rows == null)
            {
                return;
            }

            this.CustomInputDataRowsTable = new DataTable();

            try
            {
                foreach (string header in this.Model.CustomInputDataConfiguration.Headers)
                {
                    this.CustomInputDataRowsTable.Columns.Add(header);
                }

                foreach (AirSensorProductionCustomInputDataRow row in this.Model.CustomInputDataConfiguration.Rows)
                {
                    // The values are boxed to object because DataRowCollection.Add takes an object
                    // array. DataTable rejects a row with more values than there are columns, and
                    // that exception reaches the catch below.
                    this.CustomInputDataRowsTable.Rows.Add(row.Columns.Select(c => c.Value).Cast<object>().ToArray());
                }
            }
            catch (Exception)
            {
                // If building the table throws, every row in the model is cleared, and the table
                // keeps only what was added before the failure.
                this.Model.CustomInputDataConfiguration.Rows.Clear();
            }

            // Sent in every path after the rebuild, including the catch path, so the view always
            // rebinds to the new table instance.
            this.NotifyPropertyChanged(nameof(this.CustomInputDataRowsTable));
        }

        /// <summary>
        /// The warning is shown each time before the editor opens, and this method cannot cancel at
        /// that point.
        /// </summary>
        private async Task OnModifyDatabaseInsertPressed()
        {
            await this.DialogServices.ShowOkMessageBox("Attention", "Modifying the database insert command requires SQL knowledge. Faulty formatting or syntax might cause damage to the database.", MessageBoxImage.Exclamation);

            // The editor starts from the current insert command; the model is changed only when
            // the dialog is confirmed.
            using (AirSensorProductionModifyInsertCommandDialogViewModel dialog = new AirSensorProductionModifyInsertCommandDialogViewModel(this.Model.DatabaseConfiguration.InsertCommand))
            {
                if (!await this.DialogServices.ShowDialog(dialog, null))
                {
                    return;
                }

                this.Model.DatabaseConfiguration.InsertCommand = dialog.InsertCommand;
            }

        }

        /// <summary>
        /// The whole model is deep-copied so the dialog can edit the firmware configuration freely.
        /// On OK only that section is moved into the live model, and on cancel the copy is thrown
        /// away.
        /// </summary>
        private async Task OnEditSensorSizesPressed()
        {
            AirSensorProductionConfiguration config = this.Model.DeepCopy();
            AirSensorProductionEditSensorSizesDialogViewModel dialog = new AirSensorProductionEditSensorSizesDialogViewModel(config.FirmwareConfiguration);

            if (!await this.DialogServices.ShowDialog(dialog, null))
            {
                return;
            }

            this.Model.FirmwareConfiguration = config.FirmwareConfiguration;
            // Raised for Model because the firmware section was replaced as an object, so bindings
            // that read through Model must re-read it.
            this.NotifyPropertyChanged(nameof(this.Model));
        }

    }
}
