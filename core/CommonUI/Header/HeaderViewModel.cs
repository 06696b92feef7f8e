/*
 * Holds what a screen's header shows: an error message and an experiment name that raise change
 * notifications, the instrument location, and the next sample name, which AdvanceSampleName counts
 * on after each sample. The location is read once from the configuration client when the header is
 * built. The template subclass adds a back command that its owner sets.
 */
using System.Text.RegularExpressions;
using NanoDropOne.Clients.Core.Interfaces.Security;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace Pegasus.Client.Core.CommonUI.Header
{
    /// <summary>
    /// The header of a screen: its error message, the instrument's location, the experiment and
    /// the name the next sample gets.
    /// </summary>
    public class HeaderViewModel : BindableBase
    {
        private string _errorMsg;
        private string _experimentName;
        /// <summary>
        /// Starts at "Sample 1" for each new header, so a newly built screen counts from one.
        /// </summary>
        private string _nextSampleName = "Sample 1";

        public HeaderViewModel(IRegionManager regionManager,
                               ISecurityService securityService,
                               IEventAggregator eventAggregator,
                               IFileDialogService fileDialogService,
                               IDispatcherService dispatcherService,
                               IInstrumentConfigClient instrumentConfigClient)
        {
            // Read once here, so a later change in the configuration does not show in this header.
            Location = instrumentConfigClient.GetConfiguration().Location;
        }

        public string Location { get; }

        public string ErrorMsg
        {
            get => _errorMsg;
            set => SetProperty(ref _errorMsg, value);
        }

        public string ExperimentName
        {
            get => _experimentName;
            set => SetProperty(ref _experimentName, value);
        }

        public string NextSampleName
        {
            get => _nextSampleName;
            set => SetProperty(ref _nextSampleName, value);
        }

        /// <summary>
        /// Counts the next sample name on: "Sample 9" becomes "Sample 10", a name without a number
        /// gets " 2".
        /// </summary>
        public void AdvanceSampleName()
        {
            // The lazy prefix leaves the whole trailing run of digits to the second group, and
            // null is matched as an empty string so the regex does not throw.
            var match = Regex.Match(NextSampleName ?? "", @"^(.*?)(\d+)$");
            // Leading zeros are lost, as "Run 007" becomes "Run 8". An empty or null name becomes
            // " 2". A run of digits beyond long's range makes long.Parse throw OverflowException.
            NextSampleName = match.Success
                ? match.Groups[1].Value + (long.Parse(match.Groups[2].Value) + 1)
                : NextSampleName + " 2";
        }
    }

    /// <summary>
    /// The header of an editor screen, with its back button.
    /// </summary>
    public class HeaderTemplateViewModel : HeaderViewModel
    {
        public HeaderTemplateViewModel(IRegionManager regionManager,
                                       ISecurityService securityService,
                                       IEventAggregator eventAggregator,
                                       IFileDialogService fileDialogService,
                                       IDispatcherService dispatcherService,
                                       IInstrumentConfigClient instrumentConfigClient)
            : base(regionManager, securityService, eventAggregator, fileDialogService, dispatcherService, instrumentConfigClient)
        {
        }

        /// <summary>
        /// Has a public setter, so the owner assigns the command after construction; it stays null
        /// until then.
        /// </summary>
        public DelegateCommand<string> GoBackCommand { get; set; }
    }
}
