/*
 * Edits a chemometric method built from a .qnt quant file. OpenQuant lets the user pick a file and
 * loads it on a background task through LoadQuantFileInfo. That method reads and checks the file,
 * then copies the title, wavelength range, revision and components into bindable properties and
 * into the shared _methodInfo object. Most setters and the load path call ValidateChemoMethod,
 * which collects problems into a tooltip and sets IsValid, and IsValid decides whether Save and
 * Save As can run. Saving copies the editor state into _methodInfo, returns to the setup view,
 * stores the method through the data engine client and adds a created or edited audit event;
 * LoadMethodToEditor fills the editor from a stored method.
 */
using SecurityInterfaces;
using Pegasus.Client.Core.CommonUI;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using DataStorage.SharedObjects;
using Microsoft.Win32;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument;
using Pegasus.Common.Utilities;
using NanoDropOne.Clients.Core.Interfaces.Security;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using QuantFileFormat;
using QuantInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using Quant;
using System.Collections.ObjectModel;
using NServiceKit.Text;
using NServiceKit.Common;

namespace Pegasus.Client.Modules.ChemometricMethod
{
  public class ChemometricEditorViewModel : BindableBase
  {
    #region Fields

    private readonly IDialogService _dialogService;
    private readonly IRegionManager _regionManager;

    private HeaderTemplateViewModel _headerViewModel;
    public IDataEngineClient DataEngineClient { get; }

    /// <summary>
    /// Chooses the name-uniqueness rule in CheckUniqueMethodName and the audit event in SaveMethod;
    /// SaveAsMethod clears it so a copy counts as a new method.
    /// </summary>
    public bool EditingExistingMethod { get; set; }
    /// <summary>
    /// Keys are compared with MethodGroupDataId formatted as "D", and values with method names;
    /// when null, CheckUniqueMethodName accepts any name.
    /// </summary>
    public Dictionary<string, string> ExistingMethodDic { get; set; }

    public HeaderTemplateViewModel TemplateHeaderViewModel
    {
      get
      {
        return _headerViewModel;
      }
      set
      {
        _headerViewModel = value;
      }
    }
    #region Parameter Model
    private ObservableCollection<ComponentInfo> _quantComponents;
    private bool _isAutoPathlengthChecked;
    private bool _isAnalyticalWavelengthChecked;
    private string _quantMethodTitle;
    private string _quantTypeDescription;
    private string _quantDetails;
    private string _methodValidTooltip;
    private string _quantFilePath;
    private string _quantFileName;
    private string _quantLastSaved;
    private long _quantRevisionNumber;
    private bool _isValid;
    private int _analyticalWavelength = 220;
    /// <summary>
    /// Starts true, so the analytical wavelength check only fails once this is set false from
    /// outside this class.
    /// </summary>
    private bool _isAnalyticalWavelengthValid = true;

    #endregion

    private ObservableCollection<string> _tags = new ObservableCollection<string>();
    /// <summary>
    /// Holds the method that SaveMethod sends. LoadQuantFileInfo replaces it but keeps its group
    /// id, and LoadMethodToEditor swaps in the caller's object.
    /// </summary>
    internal ChemometricMethodParametersInfo _methodInfo = new ChemometricMethodParametersInfo();
    private string _newTag;
    private bool _isLoadQuantOpenEnabled = true;
    

    #endregion

    #region Constructor

    public ChemometricEditorViewModel(IRegionManager regionManager,
                                   ISecurityService securityService,
                                   IDataEngineClient dataEngineClient,
                                   IEventAggregator eventAggregator,
                                   IFileDialogService fileDialogService,
                                   IDialogService dialogService,
                                   IDispatcherService dispatcherService,
                                   IInstrumentConfigClient instrumentConfigClient)
    {
      _dialogService = dialogService;
      _regionManager = regionManager;

      DataEngineClient = dataEngineClient;
      _headerViewModel = new HeaderTemplateViewModel(regionManager,
                                                     securityService,
                                                     eventAggregator,
                                                     fileDialogService,
                                                     dispatcherService,
                                                     instrumentConfigClient);


      OpenQuantCommand = new DelegateCommand(OpenQuant);
      SaveCommand = new DelegateCommand(SaveMethod, CanSaveCommand);
      SaveAsCommand = new DelegateCommand(SaveAsMethod, CanSaveCommand);
      AddTagCommand = new DelegateCommand(AddTag, CanAddTag);
      DeleteTagCommand = new DelegateCommand<string>(DeleteTag);

      // Going back from the header shows the chemometric setup view in the content region.
      TemplateHeaderViewModel.GoBackCommand = new DelegateCommand<string>(ShowChemometricView);

      DisplayInfoCommand = new DelegateCommand<string>(DisplayInfo);
    }

    #endregion

    #region Properties

    public ObservableCollection<ComponentInfo> QuantComponents
    {
      get => _quantComponents;
      set
      {
        _quantComponents = value;
        RaisePropertyChanged("QuantComponents");
      }
    }

    public string QuantMethodTitle
    {
      get => _quantMethodTitle;
      set
      {
        // Titles longer than 50 characters keep their first 50. Illegal file-name characters are
        // then removed, so the stored title can be shorter; a 60-character title with one illegal
        // character ends up as 49 characters.
        var tempStr = value.Length > 50 ? value.Substring(0, 50) : value;
        _quantMethodTitle = FilePathSanitizer.RemoveIllegalCharFromFileName(tempStr);
        _methodInfo.MethodName = _quantMethodTitle?.Trim();
        // Passing false skips SaveSettingsToMethod, so the check runs on _methodInfo as it stands,
        // with only the trimmed name updated.
        ValidateChemoMethod(false);
        RaisePropertyChanged("QuantMethodTitle");
      }
    }

    public string QuantTypeDescription
    {
      get => _quantTypeDescription;
      set
      {
        _quantTypeDescription = value;
        RaisePropertyChanged("QuantTypeDescription");
      }
    }
    public string QuantDetails
    {
      get => _quantDetails;
      set
      {
        _quantDetails = value;
        RaisePropertyChanged("QuantDetails");
      }
    }
    public string QuantFilePath
    {
      get => _quantFilePath;
      set
      {
        _quantFilePath = value;
        RaisePropertyChanged("QuantFilePath");
      }
    }
    public string QuantFileName
    {
      get => _quantFileName;
      set
      {
        _quantFileName = value;
        RaisePropertyChanged("QuantFileName");
      }
    }
    public bool IsAutoPathlengthChecked
    {
      get => _isAutoPathlengthChecked;
      set
      {
        SetProperty(ref _isAutoPathlengthChecked, value);
        // Auto pathlength and analytical wavelength exclude each other. Clearing the other flag
        // does not loop back, because that setter's condition is false once its own field is
        // false.
        if (IsAnalyticalWavelengthChecked && _isAutoPathlengthChecked)
          IsAnalyticalWavelengthChecked = false;
        RaisePropertyChanged("IsAutoPathlengthChecked");
      }
    }
    public bool IsAnalyticalWavelengthChecked
    {
      get => _isAnalyticalWavelengthChecked;
      set
      {
        SetProperty(ref _isAnalyticalWavelengthChecked, value);
        if (_isAnalyticalWavelengthChecked && IsAutoPathlengthChecked)
          IsAutoPathlengthChecked = false;
        // The analytical wavelength error depends on this flag, so the tooltip has to be rebuilt
        // whenever the flag changes.
        ValidateChemoMethod(false);
      }
    }
    public int AnalyticalWavelength
    {
      get => _analyticalWavelength;
      set
      {
        SetProperty(ref _analyticalWavelength, value);
        ValidateChemoMethod(false);
      }
    }
    public bool IsAnalyticalWavelengthValid
    {
      get => _isAnalyticalWavelengthValid;
      set
      {
        SetProperty(ref _isAnalyticalWavelengthValid, value);
        ValidateChemoMethod(false);
      }
    }
    public string QuantLastSaved
    {
      get => _quantLastSaved;
      set => SetProperty(ref _quantLastSaved, value);
    }
    public long QuantRevisionNumber
    {
      get => _quantRevisionNumber;
      set
      {
        _quantRevisionNumber = value;
        RaisePropertyChanged("QuantRevisionNumber");
      }
    }

    public bool IsValid
    {
      get => _isValid;
      set
      {
        _isValid = value;
        RaisePropertyChanged("IsValid");
        // Save and Save As availability follows IsValid, so every assignment has to notify both
        // commands.
        SaveCommand.RaiseCanExecuteChanged();
        SaveAsCommand.RaiseCanExecuteChanged();
      }
    }

    public string MethodValidTooltip
    {
      get => _methodValidTooltip;
      set
      {
        _methodValidTooltip = value;
        RaisePropertyChanged("MethodValidTooltip");
      }
    }

    public string NewTag
    {
      get => _newTag;
      set
      {
        _newTag = value;
        RaisePropertyChanged("NewTag");
        AddTagCommand.RaiseCanExecuteChanged();
      }
    }

    public ObservableCollection<string> Tags
    {
      get => _tags;
      set
      {
        _tags = value;
        RaisePropertyChanged("Tags");  
      }
    }

    #endregion

    #region Methods

    public DelegateCommand OpenQuantCommand { get; }

    public DelegateCommand<string> DisplayInfoCommand { get; }

    void OpenQuant()
    {
      // Setup the file dialog to open.
      var fileOpenDialog = new OpenFileDialog
      {
        Filter = "qnt files (*.qnt)|*.qnt",
      };

      var result = fileOpenDialog.ShowDialog();
      // ShowDialog returns a nullable bool, so both cancel (false) and null leave without loading.
      if (result != true)
      {
        return;
      }
      // Loading runs off the UI thread, which is why LoadQuantFileInfo marshals every UI update
      // through the dispatcher.
      Task.Factory.StartNew(() =>
      {
        LoadQuantFileInfo(fileOpenDialog.FileName);
      });
    }

    public bool CanSaveCommand()
    {
      return IsValid;
    }

    public bool IsLoadQuantOpenEnabled
    {
      get => _isLoadQuantOpenEnabled;
      set
      {
        _isLoadQuantOpenEnabled = value;
        RaisePropertyChanged("IsLoadQuantOpenEnabled");
      }
    }
    
    public DelegateCommand AddTagCommand { get; }

    public void AddTag()
    {
      // Duplicate tags are not filtered; CanAddTag only blocks null or empty text. Clearing NewTag
      // afterwards makes CanAddTag false again.
      Tags.Add(NewTag);
      NewTag = "";
      RaisePropertyChanged("Tags");
    }
    public bool CanAddTag()
    {
      return !NewTag.IsNullOrEmpty();
    }
    public DelegateCommand<string> DeleteTagCommand { get; }
    public void DeleteTag(string tag)
    {
      // Removes the first equal entry and does nothing when the tag is absent.
      Tags.Remove(tag);
    }
    private bool CheckUniqueMethodName(string methodGroupDataId, string methodName)
    {

      // When creating a method, every stored name counts as a clash. When editing, the entry with
      // the same group id is skipped, so the method keeps its own name. Example: with {a:
      // "Buffer", b: "Protein"}, editing a as "Buffer" passes, and editing a as "Protein" fails.
      // The comparison is exact and case-sensitive.
      if (!EditingExistingMethod)
      {
        //In load case, make sure the quant method name does not match any Chemo method name in the folder.
        return ExistingMethodDic == null || ExistingMethodDic.Values.All(i => i != methodName);
      }

      //In edit case, make sure the quant method name does not match any other Chemo method name in the folder.
      return ExistingMethodDic == null || !ExistingMethodDic.Any(i => (i.Value == methodName) && (i.Key != methodGroupDataId));

    }
    public DelegateCommand SaveCommand { get; }

    public DelegateCommand SaveAsCommand { get; }
    
    private void SaveAsMethod()
    {
      var dialogParameters = new DialogParameters();
      // Gives the dialog all existing names plus the current name, so it can check the new name.
      dialogParameters.Add("MethodList", ExistingMethodDic.Values.ToList());
      dialogParameters.Add("OriginalMethodName", _methodInfo.MethodName);

      IDialogResult dialogResult = null;
      _dialogService.ShowMethodSaveAsDialog(dialogParameters, rel =>
      {
        dialogResult = rel;
      });


      // A null result (the callback has not run) or any button other than OK abandons Save As.
      if (dialogResult?.Result != ButtonResult.OK) return;
      string methodName = "";
      dialogResult?.Parameters.TryGetValue("MethodName", out methodName);
      // Going through the property applies the same truncation, sanitizing and validation as a
      // typed title.
      QuantMethodTitle = methodName;

      // A new group id makes the copy a separate method instead of overwriting the one being
      // edited, so it is saved and audited as a new method.
      _methodInfo.MethodGroupDataId = Guid.NewGuid();
      EditingExistingMethod = false;
      SaveMethod();
    }

    private void SaveMethod()
    {
      // Settings are copied and the view is switched on the UI thread before the data engine call,
      // so the stored object reflects the current properties.
      if (Application.Current.Dispatcher != null)
      {
        Application.Current.Dispatcher.Invoke(() =>
        {
          //set _methodInfo
          SaveSettingsToMethod();

          //go to Chemometric setup Page.
          ShowChemometricView();
        });
      }

      //save chemometric method 
      try
      {
        // Author and CreationDate are taken fresh on each save. Tags are copied into a new list,
        // so later edits in the editor do not change what was sent.
        DataEngineClient.AddOrUpdateChemometricMethod(new ChemometricMethodData
        {
          Method = this._methodInfo,
          Author = Environment.UserName,
          CreationDate = DateTime.Now,
          Tags = new List<string>(Tags)
        });

      }
      catch (Exception e)
      {
        // A failed store shows the exception message and returns before auditing, so a failed save
        // records no audit event.
        MessageBoxWPF.Show(Strings.FailToLoadQuantMethod + "\r\n" + e.Message, "", MessageBoxButton.OK, true);
        return;
      }

      //prepare message for create audit trail
      var strLogMessage1 = string.Format(Strings.chemoAuditMessage, _methodInfo.MethodName);
      var strLogMessage2 = string.Empty ;
      AuditEventId msgId = AuditEventId.MethodCreated;
      // The audit parameters are the formatted name message, an empty entry and the same message
      // again.
      List<string> messParam = new List<string> { strLogMessage1, string.Empty  , strLogMessage1};

      //process audit trail message relatedto the two operation types
      if (EditingExistingMethod)
      {
          msgId = AuditEventId.MethodEdited;
          strLogMessage2 = Strings.chemoAuditEdited;
      }
      else
      {
          msgId = AuditEventId.MethodCreated;
          strLogMessage2 = Strings.chemoAuditCreated;
      }

      //audit chemo method operation
      GlobalSettings.SecurityService.AddAuditEvent(msgId,
                                                   AuditEventCategory.Methods,
                                                   AuditEventSeverity.Information,
                                                   messParam,
                                                   strLogMessage2);
    }

    // Load Chemometric Setup
    private void ShowChemometricView(string parameter = "")
    {
      // The view is resolved from the service locator, then added to ContentRegion and activated.
      // The parameter only lets this method serve as a DelegateCommand<string> target and is not
      // read.
      var view = ServiceLocator.Current.GetInstance<ChemometricSetupView>();
      var viewRegion = _regionManager.Regions["ContentRegion"];
      viewRegion.Add(view);
      viewRegion.Activate(view);
    }
  
   /// <summary>
    /// Reads a quant file into the editor; an unreadable, non-UV or uncalibrated file is refused.
    /// </summary>
    /// <param name="originalFullPath">Full path of the .qnt file.</param>

    #region Quant Method
    private void LoadQuantFileInfo(string originalFullPath)
    {
    try
    {
      // An empty path returns before the open button is disabled, so no re-enable is needed.
      if (string.IsNullOrEmpty(originalFullPath))
      {
        return;
      }
      // Disables opening while a load runs. Each early return below re-enables it itself, because
      // returning skips the re-enable at the end of the method.
      Application.Current.Dispatcher.Invoke(() =>
      {
        IsLoadQuantOpenEnabled = false;
      });
      

      //Get BaseQuantMethod object
      Quant.TQAnalystMethod quantReader = new Quant.TQAnalystMethod();
      QuantInterfaces.IQuantParameters quantParameters;
      QuantFileFormat.UVQuantParamObject quantResult;


        try
      {
          //Load and verify QNT file
          List<string> errorList;
          // The reader reports problems through errorList; only the first one is shown.
          quantParameters = quantReader.ReadTQMethod(originalFullPath, out errorList);
          if (errorList?.Count > 0)
          {
            Application.Current.Dispatcher.Invoke(() =>
            {
              MessageBoxWPF.Show(Strings.FailToLoadQuantMethod + "\r\n" + errorList[0], "", MessageBoxButton.OK, true);

              IsLoadQuantOpenEnabled = true;
            });
            return;
          }

        //Cast to Basquant Object from loaded Quant File
        quantResult = quantParameters as QuantFileFormat.UVQuantParamObject;
          // Only UV quant parameter objects are accepted; any other result from the reader is
          // refused.
          if (quantParameters == null || quantResult == null)
          {
            Application.Current.Dispatcher.Invoke(() =>
            {
              MessageBoxWPF.Show(Strings.FailToLoadQuantMethod + "\r\n", "", MessageBoxButton.OK, true);

              IsLoadQuantOpenEnabled = true;
            });
            return;
          }

          // Uncalibrated methods are refused before any editor state changes.
          if (!quantResult.QuantGeneral.MethodCalibrated)
          {
            Application.Current.Dispatcher.Invoke(() =>
            {
              MessageBoxWPF.Show(Strings.QuantMethodNotCalibrated + "\r\n", "", MessageBoxButton.OK, true);

              IsLoadQuantOpenEnabled = true;
            });
            return;
          }
        }
        catch (Exception e)
        {
          Application.Current.Dispatcher.Invoke(() =>
          {
            MessageBoxWPF.Show(Strings.FailToLoadQuantMethod + "\r\n" + e.Message + "\r\n" + e.StackTrace, "", MessageBoxButton.OK, true);
            IsLoadQuantOpenEnabled = true;
          });
          return;
        }

      this.QuantFilePath = originalFullPath;
      this.QuantFileName = Path.GetFileName(originalFullPath);

      //get id to 
      Guid methodGroupDataId = this._methodInfo.MethodGroupDataId;
      
      // A fresh parameter object drops values from an earlier file but keeps the group id, so
      // saving after a reload updates the same stored method.
      this._methodInfo = new ChemometricMethodParametersInfo { 
                  MethodGroupDataId = methodGroupDataId 
                                      };

      //Populate MFC from Quant
      if (string.IsNullOrEmpty(this.QuantMethodTitle))
      {
        this.QuantMethodTitle = quantResult.QuantGeneral.MethodName;
      }
      this.QuantTypeDescription = quantResult.QuantGeneral.MethodTypeDescription;
      
      //capture quant details
      double startWavelen = 0, endWavelen = 0;

      // The range comes back through ref arguments, e.g. 220 and 350 give "220 nm  -  350 nm", and
      // it is also stored on _methodInfo for validation.
      quantReader.TQMeasurementRange(quantParameters, ref startWavelen, ref endWavelen); 
      this.QuantDetails = startWavelen.ToString() +" nm  -  "+ endWavelen.ToString() +" nm";
      //update chemo method info too
      this._methodInfo.MeasurementStartWavelength = startWavelen;
      this._methodInfo.MeasurementEndWavelength = endWavelen;


      //capture when updated last time
      this.QuantLastSaved = quantResult.QuantGeneral.DateLastUpdate.ToLongDateString() + " " + quantResult.QuantGeneral.DateLastUpdate.ToLongTimeString();
      this.QuantRevisionNumber = quantResult.QuantGeneral.RevisionNumber;

      List<MeasurementAnswers> quantComponents = null;
      // The reader fills quantComponents by ref; if it stays null or empty, the previous
      // QuantComponents are left in place.
      quantReader.SaveMeasureAnswers(quantParameters, ref quantComponents);
      if (quantComponents != null && quantComponents.Count > 0)
      {
        var componentList = new List<ComponentInfo>();
        // Decimal places above 3 are capped at 3, so 5 becomes 3. Negative values pass unchanged
        // and are flagged by ValidateChemoMethod.
        foreach (var quantComponent in quantComponents)
        {
          //fill Quant model to Chemo data model
          componentList.Add(new ComponentInfo
          {
            ComponentName = quantComponent.NameStr,
            Units = quantComponent.UnitStr,
            DecimalPoints =
              quantComponent.DecimalDigits > 3
                ? 3
                : quantComponent.DecimalDigits
          }) ;
        }
        //mark the first one default selected
        if (componentList.Count > 0)
        {
          // Selecting the first component by default satisfies the validation rule that at least
          // one component is shown on the LC display.
          componentList[0].SelectedForLcDisplay = true;
        }

        this.QuantComponents = new ObservableCollection<ComponentInfo>(componentList) ;
      }

      if (this.Tags == null)
      {
        this.Tags = new ObservableCollection<string>();
        
      }
      // The default true copies all properties into the new _methodInfo before checking, because
      // that object was just replaced.
      ValidateChemoMethod();
      Thread.Sleep(2000);
    }
    catch(Exception e)
      {
        // Any other failure is written to the console, and opening is enabled again so the user
        // can retry.
        Console.WriteLine(e);
        Application.Current.Dispatcher.Invoke(() =>
        {
          IsLoadQuantOpenEnabled = true;
        });
      }
      // Runs after a successful load or a caught outer exception; the early returns above never
      // reach this point.
      Application.Current.Dispatcher.Invoke(() =>
      {
        IsLoadQuantOpenEnabled = true;
      });
    }

    private void SaveSettingsToMethod()
    {
      // The name is trimmed here as in the QuantMethodTitle setter, so trailing spaces never reach
      // the stored method.
      _methodInfo.MethodName = QuantMethodTitle?.Trim();
      _methodInfo.MethodDescription = QuantTypeDescription;
      _methodInfo.QuantFileFullPath = QuantFilePath;
      _methodInfo.QuantFileName = QuantFileName;
      _methodInfo.AutoPathlength = IsAutoPathlengthChecked;
      _methodInfo.AnalyticalWavelength = _analyticalWavelength;
      _methodInfo.AnalyticalWavelengthChecked = IsAnalyticalWavelengthChecked;

      // A group id is created only when none exists, so editing and reloading keep the method's
      // identity.
      if (_methodInfo.MethodGroupDataId == Guid.Empty)
        _methodInfo.MethodGroupDataId = Guid.NewGuid();

      // The list is new, but it holds the same ComponentInfo objects, so later edits to a
      // component in the editor also change the saved object.
      var componentList = new List<ComponentInfo>();
      if (QuantComponents != null)
      {
        foreach (var component in QuantComponents)
        {
          componentList.Add(component);
        }
      }

      _methodInfo.QuantComponentList = componentList;
    }

    /// <summary>
    /// Passing false checks _methodInfo as it is without copying the properties into it first.
    /// </summary>
    public void ValidateChemoMethod(bool saveSettings = true)
    { 
      if (saveSettings)
        SaveSettingsToMethod();

      // IsValid is reset to true and set false below if any problem is found; each assignment
      // re-evaluates the save commands.
      IsValid = true;
      MethodValidTooltip = "";
      var returnvalue = "";

      const string toolTipPrefix = "\r\n  - ";

      if (string.IsNullOrWhiteSpace(_methodInfo.QuantFileFullPath))
      {
        returnvalue += toolTipPrefix + Strings.QuantMethodNotSelected;
      }

      if (string.IsNullOrEmpty(_methodInfo.MethodName))
      {
        returnvalue += toolTipPrefix + Strings.MethodNameEmpty;
      }

      // The id is formatted as "D" (hyphenated) to match the keys of ExistingMethodDic.
      if (!CheckUniqueMethodName(_methodInfo.MethodGroupDataId.ToString("D"), _methodInfo.MethodName))
      {
        returnvalue += toolTipPrefix + "\"" + _methodInfo.MethodName + "\" " + Strings.MethodNameAlreadyExist;
      }

      // The measurement range must fall within 190 to 850 nm and end above its start. Start 180
      // and end 900 add both limit messages; start 300 and end 250 adds only the not-valid
      // message.
      if (_methodInfo.MeasurementStartWavelength < 190)
      {
        returnvalue += toolTipPrefix + Strings.MeasurementRangeLowLimit;
      }

      if (_methodInfo.MeasurementEndWavelength > 850)
      {
        returnvalue += toolTipPrefix + Strings.MeasurementRangeHighLimit;
      }

      if (_methodInfo.MeasurementEndWavelength <= _methodInfo.MeasurementStartWavelength)
      {
        returnvalue += toolTipPrefix + Strings.MeasurementRangeNotValid;
      }

      // The analytical wavelength matters only while its checkbox is set.
      if (IsAnalyticalWavelengthChecked && !_isAnalyticalWavelengthValid)
      {
        returnvalue += toolTipPrefix + Strings.AnalyticalWavelengthOutOfRange;
      }

      if (_methodInfo.QuantComponentList == null || _methodInfo.QuantComponentList.Count <=0)
      {
        returnvalue += toolTipPrefix + Strings.ComponentListEmpty;
      }
      else
      {
        //warn user if any component setting has decimalpoint outside of range 0-3
        if (_methodInfo.QuantComponentList.Any(component => component.DecimalPoints < 0 || component.DecimalPoints > 3))
        {
          returnvalue += toolTipPrefix + Strings.DecimalPointsWarning;
        }

        if (_methodInfo.QuantComponentList.Count(component => component.SelectedForLcDisplay) == 0)
        {
          returnvalue += toolTipPrefix + Strings.DisplayOnLCNotSelected;
        }
      }
      
      // Any collected problem makes the tooltip the invalid header followed by one "\r\n  - " line
      // per problem; no problems gives the valid text alone.
      if (!string.IsNullOrEmpty(returnvalue))
      {
        returnvalue = Strings.MethodIsInvalid + returnvalue;
        IsValid= false;
      }
      else
        returnvalue = Strings.MethodIsValid;

      MethodValidTooltip = returnvalue;
      SaveCommand.RaiseCanExecuteChanged();
    }
    #endregion
          
          //Load Chemometric Setings to method
          public void LoadMethodToEditor(ChemometricMethodParametersInfo methodInfo,List<string> tags)
          {
              // All loading happens on the UI thread; if there is no dispatcher, nothing is
              // loaded.
              if (Application.Current.Dispatcher != null)
              {
                  // _methodInfo is replaced first, so the setters that follow, such as
                  // QuantMethodTitle writing MethodName, act on the loaded object.
                  Application.Current.Dispatcher.Invoke(() =>
                  { this._methodInfo = methodInfo;

                      //load qaunt title
                      QuantMethodTitle = methodInfo.MethodName;

                      QuantTypeDescription = methodInfo.MethodDescription;
                      
                      //load auto path and analytic wavelength setings
                      IsAutoPathlengthChecked = methodInfo.AutoPathlength;

                      IsAnalyticalWavelengthChecked = methodInfo.AnalyticalWavelengthChecked;
                      // The field is written directly to bypass the setter's validation, and the
                      // value is cast to int. A change notification follows by hand.
                      _analyticalWavelength = (int)methodInfo.AnalyticalWavelength;
                      RaisePropertyChanged("AnalyticalWavelength");

                      //load qaunt file path
                      QuantFilePath = methodInfo.QuantFileFullPath;

                      QuantFileName = methodInfo.QuantFileName;
                      //load quant detail
                      QuantDetails = methodInfo.MeasurementStartWavelength.ToString() + " nm  -  " + methodInfo.MeasurementEndWavelength.ToString() + " nm";

                      //load quant components
                      _quantComponents = new ObservableCollection<ComponentInfo>();
                      // The component collection is always rebuilt, but a change is announced only
                      // when the stored list has entries.
                      if (methodInfo.QuantComponentList != null && methodInfo.QuantComponentList.Count > 0)
                      {
                          foreach (var comp in methodInfo.QuantComponentList)
                          {
                              _quantComponents.Add(comp);
                          }
                          RaisePropertyChanged("QuantComponents");
                      }

                      // Null tags leave the current tags in place.
                      if (tags != null)
                      {
                          Tags = new ObservableCollection<string>(tags);
                      }

                      //validate method 
                      this.ValidateChemoMethod(false);
                  });
              }
          }
      

        #endregion

    public void DisplayInfo(string info)
    {
      // A new dialog view model is built for each call, and its command is executed with the given
      // text.
      var displayInfoTextDialogViewModel = new DisplayInfoTextDialogViewModel { TextToDisplay = info };
      displayInfoTextDialogViewModel.DisplayInfoTextDialogCommand.Execute();
    }
    }
}
