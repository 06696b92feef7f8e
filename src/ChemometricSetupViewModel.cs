/*
 * Backs the chemometric method list screen: it asks the data engine for methods and refills its
 * list whenever a chemometric method query event arrives. It shows the chosen method's details and
 * exposes commands to create, edit, run, delete, import and export methods. Import and export
 * share a line-based .Qmethod text format: after an idguid line, each line is a tag, the method
 * group GUID, a colon and a value, and the file ends with a hash over the lines before it. Import
 * checks that hash, parses the fields and resolves name or id clashes against the loaded list
 * before saving. Commands are enabled from SelectedMethod and security policies, so each selection
 * change re-queries them.
 */
using Pegasus.Common.Contracts.DataEngine;
using SecurityInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Domain;
using static Pegasus.Client.Core.Infrastructure.GlobalSettings;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Resources.Localization;
using Microsoft.Win32;
using CommonServiceLocator;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using static Pegasus.Client.Core.Infrastructure.Events;
using NServiceKit.Common;
using NServiceKit.Text;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using Pegasus.Client.Core.Infrastructure;

namespace Pegasus.Client.Modules.ChemometricMethod
{
    /// <summary>
    /// View model for the method list view; as a Prism navigation target it announces the methods
    /// view and checks the data server each time it is shown.
    /// </summary>
    public class ChemometricSetupViewModel : BindableBase, INavigationAware
    {
        #region Member variables

        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Bound list of methods; it is replaced or cleared only on the dispatcher thread, because
        /// WPF bindings observe it.
        /// </summary>
        private ObservableCollection<Pegasus.Common.Contracts.DataEngine.ChemometricMethodData> _loadedChemometricMethods;
        private ObservableCollection<string> _sortingOptions;
        private string _selectedSortingOption;
        private Pegasus.Common.Contracts.DataEngine.ChemometricMethodData _selectedMethod;
        private bool _autoPathlength;
        private string _methodWavelength;
        private string _filterString;
        private string _tagList;
        private bool _sortDescending;

        /// <summary>
        /// Header view model built in the constructor from the same services the screen receives;
        /// DetectDataServerRunning writes error text into it.
        /// </summary>
        private HeaderViewModel _headerViewModel;

        #endregion

        #region Properties

        public IDataEngineClient DataEngineClient { get; }

        public ChemometricSetupViewModel(
           IRegionManager regionManager, 
           NanoDropOne.Clients.Core.Interfaces.Security.ISecurityService securityService,
           IDataEngineClient dataEngineClient, 
           IEventAggregator eventAggregator,
           IFileDialogService fileDialogService,
           IDialogService dialogService,
           IDispatcherService dispatcherService,
           IInstrumentConfigClient instrumentConfigClient)
        {
            _regionManager = regionManager;
            DataEngineClient = dataEngineClient;
            _eventAggregator = eventAggregator;

            _dialogService = dialogService;

            // Each query event replaces the list contents (see Handle), so RefreshMethods only has
            // to ask for a new query.
            _eventAggregator.GetEvent<PubSubEvent<IChemometricMethodQueryEvent>>().Subscribe(Handle);

            RefreshMethods();

            ShowEditorCommand = new DelegateCommand(ShowEditorView, CanCreateMethods);
            RefreshCommand = new DelegateCommand(RefreshMethods);
            ImportMethodCommand = new DelegateCommand(ImportMethod);
            ExportMethodCommand = new DelegateCommand(ExportMethod, () => SelectedMethod != null);
            EditMethodCommand = new DelegateCommand(EditMethod, CanEditMethod);
            DeleteMethodCommand = new DelegateCommand(DeleteMethod, CanDeleteMethod);
            BackCommand = new DelegateCommand(NavigateBack);
            RunMethodCommand = new DelegateCommand(RunMethod, CanRunMethod);

            // Three fixed sort choices, with the first ("Name") selected by default.
            SortingOptions = new ObservableCollection<string> { "Name", "Date modified", "Author" };
            SelectedSortingOption = SortingOptions[0];

            // The list is created through the application dispatcher so the collection belongs to
            // the UI thread that binds to it.
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LoadedChemometricMethods = new ObservableCollection<ChemometricMethodData>();
                }
                ));
            }

            // Header
            _headerViewModel = new HeaderViewModel(regionManager, securityService, eventAggregator, fileDialogService, dispatcherService, instrumentConfigClient);
        }

        public ObservableCollection<Pegasus.Common.Contracts.DataEngine.ChemometricMethodData> LoadedChemometricMethods
        {
            get { return this._loadedChemometricMethods; }
            set { SetProperty(ref this._loadedChemometricMethods, value, "LoadedChemometricMethods"); }
        }

        public ObservableCollection<string> SortingOptions
        {
            get { return this._sortingOptions; }
            set { SetProperty(ref this._sortingOptions, value, "SortingOptions"); }
        }

        public string SelectedSortingOption
        {
            get { return this._selectedSortingOption; }
            set { SetProperty(ref this._selectedSortingOption, value, "SelectedSortingOption"); }
        }

        public Pegasus.Common.Contracts.DataEngine.ChemometricMethodData SelectedMethod
        {
            get { return _selectedMethod; }
            // Besides storing the value, the setter fills the detail fields shown for the
            // selection and refreshes every command's enablement.
            set
            {
                SetProperty(ref _selectedMethod, value, "SelectedMethod");
                if (SelectedMethod != null)
                {
                    // For example, a method measured from 220 to 750 gives "220 nm - 750 nm".
                    MethodWavelength = string.Format("{0} nm - {1} nm", value.Method.MeasurementStartWavelength, value.Method.MeasurementEndWavelength);
                    AutoPathlength = value.Method.AutoPathlength;
                    TagList = "Tags: ";

                    if (SelectedMethod.Tags != null)
                    {
                        foreach (string tag in SelectedMethod.Tags)
                        {
                            // Each tag is followed by ", ", so tags "a" and "b" give "Tags: a, b,
                            // " before trimming.
                            TagList += tag + ", ";
                        }
                    }

                    // Trimming commas and spaces from both ends turns "Tags: a, b, " into "Tags:
                    // a, b", and with no tags turns "Tags: " into "Tags:".
                    TagList = TagList.Trim(new char[] { ',', ' ' });
                }
                else
                {
                    // With no selection the detail fields are reset; here TagList keeps its
                    // trailing space because it is not trimmed.
                    MethodWavelength = "";
                    AutoPathlength = false;
                    TagList = "Tags: ";
                }
                // Edit, export, delete and run all test SelectedMethod in their can-execute
                // checks, so they must be re-evaluated after every selection change.
                EditMethodCommand.RaiseCanExecuteChanged();
                ExportMethodCommand.RaiseCanExecuteChanged();
                DeleteMethodCommand.RaiseCanExecuteChanged();
                ImportMethodCommand.RaiseCanExecuteChanged();
                RunMethodCommand.RaiseCanExecuteChanged();
            }
        }

        public bool AutoPathlength
        {
            get => _autoPathlength;

            set
            {
                _autoPathlength = value;
                RaisePropertyChanged("AutoPathlength");
            }
        }

        public string MethodWavelength
        {
            get => _methodWavelength;

            set
            {
                _methodWavelength = value;
                RaisePropertyChanged("MethodWavelength");
            }
        }

        public string FilterString
        {
            get => _filterString;

            set
            {
                _filterString = value;
                RaisePropertyChanged("FilterString");
            }
        }

        public string TagList
        {
            get => _tagList;

            set
            {
                _tagList = value;
                RaisePropertyChanged("TagList");
            }
        }

        public bool SortDescending
        {
            get => _sortDescending;

            set
            {
                _sortDescending = value;
                RaisePropertyChanged("SortDescending");
            }
        }

        public HeaderViewModel HeaderViewModel
        {
            get => _headerViewModel;
            set => _headerViewModel = value;
        }

        #endregion

        #region Command handling
        /// <summary>
        /// Replaces the list contents with the methods carried by the event, on the dispatcher
        /// thread, then selects the method whose name sorts first.
        /// </summary>
        public void Handle(IChemometricMethodQueryEvent message)
        {
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Any exception from clearing is swallowed, so the new methods are still
                        // added.
                        LoadedChemometricMethods.Clear();
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                    foreach (Pegasus.Common.Contracts.DataEngine.ChemometricMethodData method in message.Methods)
                    {
                        LoadedChemometricMethods.Add(method);
                    }
                    if (LoadedChemometricMethods.Count > 0)
                    {
                        // Ordering by name picks the alphabetically first method, e.g. "Alpha"
                        // over "Beta", whatever order the event delivered.
                        SelectedMethod = LoadedChemometricMethods.OrderBy(x => x.Method.MethodName).ToList()[0];
                    }
                }
                ));
            }
        }

        public DelegateCommand ShowEditorCommand { get; }
        public DelegateCommand RefreshCommand { get; }
        public DelegateCommand DeleteMethodCommand { get; }
        public DelegateCommand EditMethodCommand { get; }
        public DelegateCommand ImportMethodCommand { get; }
        public DelegateCommand ExportMethodCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand RunMethodCommand { get; }

        /// <summary>
        /// Opens a new, unsaved method in the editor: flags are set and the loaded methods are
        /// handed over before the view is shown, and validation runs once it is active.
        /// </summary>
        private void ShowEditorView()
        {
            var editorView = CommonServiceLocator.ServiceLocator.Current.GetInstance<ChemometricEditorView>();
            ((ChemometricEditorViewModel)(editorView.DataContext)).EditingExistingMethod = false;
            ((ChemometricEditorViewModel)(editorView.DataContext)).ExistingMethodDic = LoadedChemometricMethods?.ToDictionary(i => new KeyValuePair<string, string>(i.Method.MethodGroupDataId.ToString("D"), i.Method.MethodName));
            
            // The editor is added to and activated in the shared content region directly, without
            // a navigation request.
            var region = _regionManager.Regions["ContentRegion"];
            region.Add(editorView);
            region.Activate(editorView);
            ((ChemometricEditorViewModel)(editorView.DataContext)).ValidateChemoMethod(true);
            
        }

        private bool CanCreateMethods()
        {
            // Method creation depends on the same policy that CanEditMethod checks.
            return SecurityService.GetBooleanPolicyValue("options AllowMethodCreate");
        }

        private void NavigateBack()
        {
            // The completion callback is empty, so a failed navigation is not reported here.
            _regionManager.RequestNavigate("ContentRegion", "PegasusDashboardView", nr => { });
        }

        private void RefreshMethods()
        {
            // Only starts the query; the list changes when Handle receives the resulting event.
            DataEngineClient.QueryChemometricMethods();
        }

        private void ImportMethod()
        {
          
            var dialog = new OpenFileDialog();
            // Only .Qmethod files are offered; the chosen path goes to ImportMethodFile.
            dialog.Filter = "Chemometric method (*.Qmethod)|*.Qmethod";
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                ImportMethodFile(dialog.FileName);
            }
        }
        /// <summary>
        /// Returns false for an empty path, a failed hash check, a file without method parameters,
        /// or any exception while reading or saving; any other file ends in SaveMethodToDb.
        /// </summary>
        private bool ImportMethodFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            try
            {
                var allLines = File.ReadAllText(fileName, Encoding.UTF8);
                // The hash is checked before any parsing, so an altered file is rejected with a
                // message and nothing is saved.
                if (!ValidateHash(fileName))
                {
                    MessageBoxWPF.Show(Strings.FileHasBeenModified, "", MessageBoxButton.OK, true);
                    return false;
                }

                // Until an idguid line is read, id stays this marker, and the lines that check for
                // the id are skipped unless they contain that marker text.
                string id = "invalidguid";
                string methodData = string.Empty;
                byte[] quantData = null;
                string author = string.Empty;
                DateTime createDt = DateTime.MinValue;
                List<string> tagList = null;
                // Each field value starts after its tag plus the 37 characters of GUID and colon;
                // for "author:" (7) that is index 44.
                int idLen = 37; // "14ac12b7-bfc0-4841-854b-4719b02bb4ed:" length is 37
                using (System.IO.StringReader reader = new System.IO.StringReader(allLines))
                {
                    string tline = reader.ReadLine();
                    while (tline != null)
                    {
                        if (tline.StartsWith("idguid:"))
                        {
                            id = tline.Substring(7);
                        }
                        else if (tline.StartsWith("quantmethod:"))
                        {                            
                            // The quant data is only taken when the line carries the current id;
                            // it is decoded from Base64 back to the file bytes written by export.
                            if (tline.Contains(id))
                            {
                                int qdataStartIndex = 12; // "quantmethod:" length is 12
                                qdataStartIndex += idLen;
                                quantData = Convert.FromBase64String(tline.Substring(qdataStartIndex));
                            }
                        }
                        else if (tline.StartsWith("chemomethodparaminfo:"))
                        {
                            int methodStartIndex = 21; // "chemomethodparaminfo:" length is 21
                            methodStartIndex += idLen;
                            // Unlike the other fields, the method parameters line is taken without
                            // checking that it carries the id.
                            methodData = tline.Substring(methodStartIndex);
                        }
                        else if (tline.StartsWith("author:"))
                        {
                            if (tline.Contains(id))
                            {
                                author = tline.Substring(7+ idLen);
                            }
                        }
                        else if (tline.StartsWith("creationdate:"))
                        {
                            if (tline.Contains(id))
                            {
                                long tics;
                                // If parsing fails, tics stays 0 and the creation date becomes the
                                // file-time epoch in UTC rather than an error.
                                long.TryParse(tline.Substring(13+ idLen), out tics);
                                createDt = DateTime.FromFileTimeUtc(tics);
                            }
                        }
                        else if (tline.StartsWith("tags:"))
                        {
                            if (tline.Contains(id))
                            {
                                // Tags are read with the same serializer that ExportMethodFile
                                // used to write them.
                                tagList = TypeSerializer.DeserializeFromString<List<string>>(tline.Substring(5+ idLen));
                            }
                        }
                        tline = reader.ReadLine();
                    }
                }
                // Method parameters are the only required field; a missing author, date, tags or
                // quant data still imports with defaults.
                if (string.IsNullOrEmpty(methodData))
                {
                    MessageBoxWPF.Show(Strings.CannotReadQmethodFile, "", MessageBoxButton.OK, true);
                    return false;
                }
                SaveMethodToDb("CHEMOMETRIC_METHOD", methodData, author, createDt, tagList, quantData); 
            }
            catch (Exception)
            {
                MessageBoxWPF.Show(Strings.CannotReadQmethodFile, "", MessageBoxButton.OK, true);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Saves an imported method, first resolving clashes with the loaded list: an over-long
        /// name must be replaced through the dialog, then CheckMethodExists picks overwrite, rename
        /// or new-id handling. Any other group type is ignored.
        /// </summary>
        private void SaveMethodToDb(string groupType, string serializedMethod, string author, DateTime dtCreation, List<string> lstTags, byte[] fileBytes = null)
        {
            if (groupType == "CHEMOMETRIC_METHOD")
            {
                var chemoMethod = TypeSerializer.DeserializeFromString<DataStorage.SharedObjects.ChemometricMethodParametersInfo>(serializedMethod);
                var data = new Pegasus.Common.Contracts.DataEngine.ChemometricMethodData();

                // If the stored short file name is empty, it is rebuilt from the last part of the
                // full quant file path.
                if (chemoMethod.QuantFileName.IsEmpty())
                {
                    chemoMethod.QuantFileName = Path.GetFileName(chemoMethod.QuantFileFullPath);
                }

                data.Method = chemoMethod;
                data.Author = author;
                data.CreationDate = dtCreation;
                data.Tags = lstTags;

                string newMethodName = chemoMethod.MethodName;
                bool isOverwrite = false;

                // Names over 50 characters force the overwrite dialog first; cancelling it
                // abandons the import.
                if (newMethodName.Length > 50)
                {
                    if (!ShowOverwriteDialog(chemoMethod.MethodName, out newMethodName, out isOverwrite))
                    {
                        return;
                    }

                }
                chemoMethod.MethodName = newMethodName;

                // The clash check runs against the in-memory list, so it reflects the most recent
                // query result rather than the database itself.
                int existenceLevel = CheckMethodExists(chemoMethod.MethodName, chemoMethod.MethodGroupDataId, out Guid existMethodGroupId);
                switch (existenceLevel)
                {
                    // Overwrite keeps both name and id, so AddOrUpdate replaces the stored method;
                    // renaming also gets a new id so it does not replace the existing one.
                    case 1:
                        //(same Name, same Id): overwrite, or rename the imported one
                        if (!ShowOverwriteDialog(chemoMethod.MethodName, out newMethodName, out isOverwrite))
                        {
                            return;
                        }

                        if (!isOverwrite)
                        {                                                  
                            chemoMethod.MethodName = newMethodName;                            
                            chemoMethod.MethodGroupDataId = Guid.NewGuid();
                        }
                        break;
                    // Overwrite deletes the stored method found under the other id, then saves the
                    // import under a fresh id.
                    case 2:
                        //(same Name, diff Id): Replace the existing one in DB or rename the imported one
                        if (!ShowOverwriteDialog(chemoMethod.MethodName, out newMethodName, out isOverwrite))
                        {
                            return;
                        }
                        if (isOverwrite)
                        {
                            DataEngineClient.DeleteChemometricMethod(
                                new Pegasus.Common.Contracts.DataEngine.ChemometricMethodData() { Method = new DataStorage.SharedObjects.ChemometricMethodParametersInfo() { MethodName = chemoMethod.MethodName, MethodGroupDataId = existMethodGroupId } });
                            chemoMethod.MethodGroupDataId = Guid.NewGuid();
                        }
                        else
                        {                            
                            chemoMethod.MethodName = newMethodName;
                            
                            chemoMethod.MethodGroupDataId = Guid.NewGuid();
                        }
                        break;
                    // Only the id clashes, so a fresh id keeps the existing method and adds the
                    // import beside it.
                    case 3:
                        //(diff Name, same Id): Save under MethodName with a new Id
                        chemoMethod.MethodGroupDataId = Guid.NewGuid();
                        break;
                    // Level 0 (no clash) and level 4 (name still over 50 characters) save the
                    // method unchanged.
                    default:
                        break;
                }

                // The decoded quant file bytes are sent with the method, or null when the file had
                // no matching quant line.
                DataEngineClient.AddOrUpdateChemometricMethod(data, fileBytes);
            }
        }


        /// <summary>
        /// Asks the user to overwrite or rename; returns false on any result other than OK,
        /// otherwise copies the name and overwrite flag from the dialog.
        /// </summary>
        private bool ShowOverwriteDialog(string methodName, out string newMethodName, out bool isOverwrite)
        {
            // The out values start empty and false, so a cancelled dialog leaves nothing usable
            // for the caller.
            newMethodName = "";
            isOverwrite = false;

            DialogParameters p = new DialogParameters
                {
                    { "MethodList", LoadedChemometricMethods.Select(i => i.Method.MethodName).ToList() },
                    { "OriginalMethodName", methodName }
                };

            IDialogResult dialogResult = null;
            // The result is read straight after this call, so the callback must have run by then;
            // if it never runs, dialogResult stays null and the method returns false.
            _dialogService.ShowMethodOverwriteConfirmationDialog(p, (IDialogResult rel) => dialogResult = rel);

            if (dialogResult?.Result != ButtonResult.OK)
            {
                return false;
            }

            dialogResult?.Parameters.TryGetValue<string>("MethodName", out newMethodName);
            dialogResult?.Parameters.TryGetValue<bool>("IsOverwrite", out isOverwrite);

            return true;
        }

        /// <summary>
        /// Asks for a target path and writes the selected method; only a failed write shows a
        /// message, and a cancelled dialog does nothing.
        /// </summary>
        private void ExportMethod()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = Strings.strChemometricMethod + " (*.Qmethod)|*.Qmethod";
            dialog.RestoreDirectory = true;
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                if (!ExportMethodFile(SelectedMethod, dialog.FileName))
                {
                    MessageBoxWPF.Show(Strings.CannotExportQmethodFile, "", MessageBoxButton.OK, true);
                }
            }
        }

        /// <summary>
        /// Writes the selected method as a .Qmethod file; returns false for an empty path or when
        /// the data engine's quant file does not exist.
        /// </summary>
        private bool ExportMethodFile(Pegasus.Common.Contracts.DataEngine.ChemometricMethodData method, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            var quantFile = DataEngineClient.GetChemometricFile(method);
            if (File.Exists(quantFile))
            {
                // The idguid line comes first because import reads it before checking the id on
                // every later line.
                string output = "idguid:" + method.Method.MethodGroupDataId.ToString();
                output += "\r\n";
                var quantContent = File.ReadAllBytes(quantFile);
                // The quant file bytes are stored as Base64 so they fit on one text line.
                string quantStr = "quantmethod:" + method.Method.MethodGroupDataId.ToString() + ":" + Convert.ToBase64String(quantContent);
                output += quantStr;

                string methodStr = "chemomethodparaminfo:" + method.Method.MethodGroupDataId.ToString() + ":" + TypeSerializer.SerializeToString(method.Method);
                output += "\r\n";
                output += methodStr;

                string authorStr = "author:" + method.Method.MethodGroupDataId.ToString() + ":" + method.Author;
                output += "\r\n";
                output += authorStr;

                // The date is stored as a UTC file time, which import parses back with
                // FromFileTimeUtc.
                string dtStr = "creationdate:" + method.Method.MethodGroupDataId.ToString() + ":" + method.CreationDate.ToFileTimeUtc().ToString();
                output += "\r\n";
                output += dtStr;

                string tagStr = "tags:" + method.Method.MethodGroupDataId.ToString() + ":" + TypeSerializer.SerializeToString(method.Tags);
                output += "\r\n";
                output += tagStr;
                
                // The hash covers every line above joined by CRLF with no trailing break, the
                // exact string ValidateHash rebuilds on import.
                string hashCode = GenHashFromString(output);
                string hashStr = "hash:" + method.Method.MethodGroupDataId.ToString() + ":" + hashCode;
                output += "\r\n";
                output += hashStr;

                File.WriteAllText(fileName, output);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hashes the fixed prefix plus the text as UTF-8 with SHA-256, and returns the hash bytes
        /// decoded as UTF-8 text.
        /// </summary>
        private string GenHashFromString(string strData)
        {
            string strHash = "HASH_SALT_PLACEHOLDER" + strData;
            byte[] hashBytes = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(strHash));
            return Encoding.UTF8.GetString(hashBytes);
        }

        /// <summary>
        /// Recomputes the export hash from the file's own lines and compares it with the stored
        /// hash; returns false when there is no hash line for the id or the values differ.
        /// </summary>
        private bool ValidateHash(string strFilename)
        {
            var allLines = File.ReadAllText(strFilename);
            // Only a file that has none of the idguid, hash or author tags skips validation.
            if(!allLines.Contains("idguid:") && !allLines.Contains("hash:") && !allLines.Contains("author:"))
            {
                // this a a old format, no validation needed.
                return true;
            }
            string strInputData = string.Empty;
            string id = "invalidguid";
            string strOrigHash = string.Empty;
            using (System.IO.StringReader reader = new System.IO.StringReader(allLines))
            {
                string tline = reader.ReadLine();
                while (tline != null)
                {
                    if (tline.StartsWith("idguid:"))
                    {
                        id = tline.Substring(7);
                        // Each accepted line is added back with CRLF, matching how
                        // ExportMethodFile joined them.
                        strInputData += tline;
                        strInputData += "\r\n";
                    }
                    else if (tline.StartsWith("quantmethod:"))
                    {
                        if (tline.Contains(id))
                        {
                            strInputData += tline;
                            strInputData += "\r\n";
                        }
                    }
                    else if (tline.StartsWith("chemomethodparaminfo:"))
                    {
                        if (tline.Contains(id))
                        {
                            strInputData += tline;
                            strInputData += "\r\n";
                        }
                    }
                    else if (tline.StartsWith("author:"))
                    {
                        if (tline.Contains(id))
                        {
                            strInputData += tline;
                            strInputData += "\r\n";
                        }
                    }
                    else if (tline.StartsWith("creationdate:"))
                    {
                        if (tline.Contains(id))
                        {
                            strInputData += tline;
                            strInputData += "\r\n";
                        }
                    }
                    else if (tline.StartsWith("tags:"))
                    {
                        if (tline.Contains(id))
                        {
                            // Tags is the last hashed line, so it gets no trailing CRLF, as in
                            // export.
                            strInputData += tline;                            
                        }
                    }
                    else if (tline.StartsWith("hash:"))
                    {
                        if (tline.Contains(id))
                        {
                            // The hash text can hold line breaks, so it runs from here to the end of the file.
                            strOrigHash = allLines.Substring(allLines.IndexOf(tline, StringComparison.Ordinal) + 42);
                        }
                    }
                    tline = reader.ReadLine();
                }
            }
            string strGenHash = GenHashFromString(strInputData);
            // A missing hash line counts as a failure, not as an old format.
            if (strOrigHash == string.Empty || strGenHash != strOrigHash)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Opens the selected method in the editor: the view is added and activated first, then
        /// marked as an existing method and loaded with its parameters, tags and the id-to-name map
        /// of loaded methods.
        /// </summary>
        private void EditMethod()
        {
            var editor = CommonServiceLocator.ServiceLocator.Current.GetInstance<ChemometricEditorView>();

            var region = _regionManager.Regions["ContentRegion"];
            region.Add(editor);
            region.Activate(editor);

            ((ChemometricEditorViewModel)(editor.DataContext)).EditingExistingMethod = true;
            ((ChemometricEditorViewModel)(editor.DataContext)).LoadMethodToEditor(SelectedMethod.Method, SelectedMethod.Tags);
            ((ChemometricEditorViewModel)(editor.DataContext)).ExistingMethodDic = LoadedChemometricMethods?.ToDictionary(i => i.Method.MethodGroupDataId.ToString("D"), i => i.Method.MethodName);
        }

        private bool CanEditMethod()
        {
            // Editing uses the create permission, and is always off when nothing is selected.
            bool enabled = SecurityService.GetBooleanPolicyValue("options AllowMethodCreate");
            if (SelectedMethod == null)
            {
                enabled = false;
            }

            return enabled;
        }

        private bool CanRunMethod()
        {
            if (SelectedMethod == null) return false;

            // Checks the file system on each re-evaluation, so Run turns off when the method's
            // quant file is missing.
            return File.Exists(DataEngineClient.GetChemometricFile(SelectedMethod));
        }

        private void RunMethod()
        {
            var navigationParameters = new NavigationParameters
            {
                { "SelectedMethod", SelectedMethod }
            };
            // The selected method is passed to the run view under the "SelectedMethod" key.
            _regionManager.RequestNavigate("ContentRegion", "ChemometricRunView", navigationParameters);
        }

        private void DeleteMethod()
        {
            // Anything but OK in the confirmation cancels the delete.
            if (MessageBoxWPF.Show(Strings.MethodDeleteConfirm, "", MessageBoxButton.OKCancel, false) != MessageBoxWPF.MessageBoxResultWPF.OK)
            {
                return;
            }

            // The audit text is built before SelectedMethod is cleared, because it needs the
            // method name.
            string msg = string.Format(Strings.chemoAuditMessage, SelectedMethod.Method.MethodName);
            DataEngineClient.DeleteChemometricMethod(SelectedMethod);
            // The method is removed from the local list right away instead of waiting for a new
            // query.
            LoadedChemometricMethods.Remove(SelectedMethod);
            SelectedMethod = null;

            var msgs = new List<string>();
            msgs.Add(msg);
            msgs.Add(string.Empty);
            msgs.Add(msg);

            var category = Strings.chemoAuditDeleted;
            // Records the deletion as an audit event in the file-access category.
            SecurityService.AddAuditEvent(AuditEventId.ChemometricMethodDeleted, AuditEventCategory.FileAccess, AuditEventSeverity.Info, msgs, category, default(Guid), "");
        }

        /// <summary>
        /// Delete needs its policy and a selection; any exception from the policy lookup disables
        /// the command.
        /// </summary>
        private bool CanDeleteMethod()
        {
            bool enabled;

            try
            {
                enabled = SecurityService.GetBooleanPolicyValue("options AllowMethodDelete");
                if (SelectedMethod == null)
                {
                    enabled = false;
                }
            }
            catch
            {
                return false;
            }

            return enabled;
        }

        /// <summary>
        /// Filter the list to show only values that match the search text
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event arguments</param>
        public void Filter(object sender, System.Windows.Data.FilterEventArgs e)
        {
            // Items that are not methods are left with whatever Accepted already holds.
            Pegasus.Common.Contracts.DataEngine.ChemometricMethodData result = e.Item as Pegasus.Common.Contracts.DataEngine.ChemometricMethodData;

            if (result != null)
            {
                // If nothing is in the search box, show all results
                if (FilterString.IsNullOrEmpty())
                {
                    e.Accepted = true;
                    return;
                }

                // If the search string found in the item
                e.Accepted = result.Method.MethodName.ToLower().Contains(FilterString.ToLower());
            }
        }

        #endregion

        /// <summary>
        /// Called on each navigation to the view; it only sets the header error and never clears
        /// it.
        /// </summary>
        private void DetectDataServerRunning()
        {
            if (!TroubleShootHelper.CheckDataServiceRunning())
            {
                HeaderViewModel.ErrorMsg = Strings.DataServerBroken;
            }
        }

        /// <summary>
        /// Classifies a name and id against the loaded list: 0 no clash, 1 same name and id, 2 same
        /// name with another id, 3 another name with the same id, 4 name over 50 characters. It
        /// also returns the matching stored id.
        /// </summary>
        private int CheckMethodExists(string methodName, Guid methodGroupId, out Guid existMethodGroupId)
        {
            //sameName, sameId;
            //sameName, diffId;
            //diffName, sameId;
            //diffName, diffId;0
            existMethodGroupId = Guid.Empty;
            if (methodName.Length > 50)
            { 
                return 4; 
            }
            // Collects every method that shares either the name or the id; an empty result means
            // no clash.
            var matched = LoadedChemometricMethods.Where(i => i.Method.MethodName == methodName || i.Method.MethodGroupDataId == methodGroupId).ToList();
            if (matched.Count == 0)
            {
                return 0;
            }
            // Cases are tested in order 1, 2, 3, so a method sharing both name and id wins over
            // one sharing just one of them.
            var sameNameAndId = matched.Where(i => i.Method.MethodName == methodName && i.Method.MethodGroupDataId == methodGroupId).ToList();
            if (sameNameAndId.Count != 0)
            {
                existMethodGroupId = sameNameAndId.First().Method?.MethodGroupDataId ?? Guid.Empty;
                return 1;
            }
            var sameNameOtherId = matched.Where(i => i.Method.MethodName == methodName && i.Method.MethodGroupDataId != methodGroupId).ToList();
            if (sameNameOtherId.Count != 0)
            {
                existMethodGroupId = sameNameOtherId.First().Method?.MethodGroupDataId ?? Guid.Empty;
                return 2;
            }
            var otherNameSameId = matched.Where(i => i.Method.MethodName != methodName && i.Method.MethodGroupDataId == methodGroupId).ToList();
            if (otherNameSameId.Count != 0)
            {
                existMethodGroupId = otherNameSameId.First().Method?.MethodGroupDataId ?? Guid.Empty;
                return 3;
            }

            return 0;
        }
        #region INavigationAware implementation

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Announces the methods view to other listeners each time this view is shown.
            _eventAggregator.GetEvent<ApplicationChangeEvent>().Publish(ApplicationViewName.MethodsView);
            DetectDataServerRunning();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false makes Prism create a new view instance for each navigation instead
            // of reusing this one.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
    }
}
