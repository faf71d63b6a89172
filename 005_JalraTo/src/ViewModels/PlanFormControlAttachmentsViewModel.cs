/*
 * The view model lists the attachments linked to one custom-form control of a plan, and it lets
 * the user link new evidence or unlink evidence that exists only offline. OnAppearing reads the
 * selected control from the shared app state and loads the plan. It then sets the edit/unlock
 * state, and SetupShowEvidence turns each evidence row linked through the joining table into an
 * EvidenceGallery tile. The UpdateLink and UpdateSelectEvidenceLinks overrides first call
 * CreateEvidenceControlObject so the control has data for the selected row. They then insert any
 * missing links, reload the plan and rebuild the gallery. Removal and the remove button both count
 * only evidence whose ID is 0, and the plan is saved on close, on disappearing and before adding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using Ninject;
using JalraTo.Models;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanFormControlAttachmentsViewModel : EvidenceMenu
    {
        /// <summary>
        /// Set from the app state holder in SetupShowEvidence and reused by
        /// CreateEvidenceControlObject; it stays 0 until SetupShowEvidence has run.
        /// </summary>
        private int planMobileId;
        /// <summary>
        /// Comes from CDF_AttachmentSelectedControl in OnAppearing; CreateEvidenceControlObject may
        /// replace it with a new Control and write it back to the app state.
        /// </summary>
        private Control _control;
        private Evidence _evidence;
        private Plan _plan;
        private string _pageTitle;

        private bool _noEvidenceImage;
        /// <summary>
        /// Recomputed only by UpdateButtons, which needs Enabled and at least one selected offline
        /// item.
        /// </summary>
        private bool _showRemoveButton;
        private bool _showEditUnlockButton;
        private string _editUnlockText;

        #region Bindable Commands ...

        /// <summary>
        /// Each read of this property builds a new Command instance around OnShowDetailCommand.
        /// </summary>
        public ICommand ShowDetailCommand => new Command<EvidenceGallery>(OnShowDetailCommand);

        #endregion

        #region Public Properties ...

        public Control Control
        {
            get => _control;
            set => SetProperty(ref _control, value);
        }

        public Evidence Evidence
        {
            get => _evidence;
            set => SetProperty(ref _evidence, value);
        }

        public Plan Plan
        {
            get => _plan;
            set => SetProperty(ref _plan, value);
        }

        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        public bool NoEvidenceImage
        {
            get => _noEvidenceImage;
            set => SetProperty(ref _noEvidenceImage, value);
        }

        public bool ShowRemoveButton
        {
            get => _showRemoveButton;
            set => SetProperty(ref _showRemoveButton, value);
        }

        public bool ShowEditUnlockButton
        {
            get => _showEditUnlockButton;
            set => SetProperty(ref _showEditUnlockButton, value);
        }

        public string EditUnlockText
        {
            get => _editUnlockText;
            set => SetProperty(ref _editUnlockText, value);
        }

        #endregion

        #region Private Services ... 

        /// <summary>
        /// These fields are resolved from the Ninject container when the instance is built, so
        /// App.Container must be configured before this view model is created.
        /// </summary>
        private readonly IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();
        private readonly IPlanDataService _planDataService = App.Container.Get<IPlanDataService>();
        private readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>(); 

        #endregion

        public PlanFormControlAttachmentsViewModel()
        {
            System.Console.WriteLine("PlanFormControlAttachmentsViewModel");
            // base
            Title = "";

            //  update plan attachment link...
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdatePlanCDFAttachmentLinkMessage", OnUpdateEvidenceLink);
            // The recorder message carries one Evidence and the picker message carries a list;
            // both are keyed on the sender type and the message string, and the unsubscribe calls
            // use the same pairs.
            MessagingCenter.Subscribe<PlanSelectEvidenceViewModel, List<Evidence>>(this, "UpdatePlanCDFSelectAttachmentLinkMessage", OnUpdateSelectEvidenceLinks);

            // Both buttons start hidden; OnAppearing and UpdateButtons recompute them later.
            ShowRemoveButton = false;
            ShowEditUnlockButton = false;
        }

        /// <summary>
        /// Unsubscribing runs only when the finalizer runs, so until collection this instance keeps
        /// receiving link messages; EvidenceMenu links them only on the screen that opened the
        /// picker or the recorder.
        /// </summary>
        ~PlanFormControlAttachmentsViewModel()
        {
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdatePlanCDFAttachmentLinkMessage");
            MessagingCenter.Unsubscribe<PlanSelectEvidenceViewModel, List<Evidence>>(this, "UpdatePlanCDFSelectAttachmentLinkMessage");
        }

        #region Base Actions ...

        /// <summary>
        /// The plan is saved before leaving so its state persists; GoBackAsync is started but not
        /// awaited.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            _planUtilService.SavePlan(Plan);
            _navigationService.GoBackAsync();
        }

        private void OnShowDetailCommand(EvidenceGallery evidence)
        {
        }

        #endregion

        #region Current Page Actions ... 

        public void OnAppearing()
        {
            // Records in the shared app state which evidence screen is active.
            _appStateHolder.EvidenceViewActive = EvidenceViewActive.PlanCDFAttachment;

            // The stored value is cast, so it must be a Control or null; any other type throws
            // InvalidCastException here.
            Control = (Control)_appStateHolder.CDF_AttachmentSelectedControl;
            Plan = _planUtilService.LoadPlan(0);

            if (Plan != null)
            {
                // The returned pair gives the visibility of the edit/unlock button (Item1) and its
                // text (Item2).
                var a = _planUtilService.CanShowUnlockOrEdit(Plan);
                ShowEditUnlockButton = a.Item1;
                EditUnlockText = a.Item2;

                // Enabled is later combined with the offline count in UpdateButtons to decide
                // whether removal is offered.
                Enabled = _planUtilService.CanEditPlanCDF(Plan);

                SetupShowEvidence();
            }

            // The permission check is started without awaiting, so the rest of OnAppearing runs at
            // once.
            _permissionsUtilService.CheckAndRequestPermissionsAsync(MainPage);

            // Refresh...
            UpdatePanelAndButtons();
        }

        public void OnDisappearing()
        {         
            _planUtilService.SavePlan(Plan);           
        }

        /// <summary>
        /// Only the edit/unlock state is refreshed here; the remove button is handled by
        /// UpdateButtons.
        /// </summary>
        private void UpdatePanelAndButtons()
        {
            var a = _planUtilService.CanShowUnlockOrEdit(Plan);
            ShowEditUnlockButton = a.Item1;
            EditUnlockText = a.Item2;
        }

        /// <summary>
        /// Attachments are found in two steps: the control's data for the selected row, then the
        /// joining-table evidence keyed by that data's MobileID. If Control is null or no row data
        /// exists, EvidencesUI is left as it was.
        /// </summary>
        public void SetupShowEvidence()
        {
            planMobileId = _appStateHolder.PlanMobileID;

            var selectedFormId = _appStateHolder.CDF_FormSelectedID;
            // The form data id comes from the plan mobile id and the selected form id, and it
            // scopes every control lookup below.
            var FormDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(planMobileId, selectedFormId);

            if (Control != null)
            {
                // The page title comes from the selected section (the parent control), not from
                // the attachment control itself.
                int parentControlMobileID = _appStateHolder.CDF_SectionSelectedControlMobileID;
				Meldaro.Models.Database.Control parentControl = _customFormDataService.GetPlanControlByMobileID(_appStateHolder.PlanMobileID, parentControlMobileID, FormDataMobileId);
				if (parentControl != null)
				{
                    Title = parentControl.Name;

				}

                // Now need to build up control for the CDF from two sources...
                // 1. The plan so should have control
                // 2. The joining table with any attached evidence...

                var control = _customFormDataService.GetControlByMobileID(Control.MobileID, FormDataMobileId);
                // A null result means the selected row has no data yet, so nothing can be linked
                // and the gallery is not rebuilt.
                var data = _customFormDataService.GetControlDataByRowSelected(control);
                
                if (data != null)
                {
                    // use joining table to get the attachments...
                    Evidences = _evidenceDataService.GetPlanCDFEvidenceByControlMobileID(data.MobileID);

                    // The existing collection is reused and cleared, so bindings keep the same
                    // instance.
                    if (EvidencesUI == null)
                    {
                        EvidencesUI = new ObservableCollection<EvidenceGallery>();
                    }
                    else
                    {
                        EvidencesUI.Clear();
                    }

                    // The selection is cleared because every tile is about to be rebuilt.
                    SelectedEvidence = null;
                    
                    if (Evidences != null && Evidences.Count > 0)
                    {
                        foreach (var evidence in Evidences)
                        {
                            if (evidence != null)
                            {
                                EvidenceGallery item;
                                
                                // A picture gets a photo thumbnail only when both Path and
                                // FileName are set; otherwise it falls back to the icon view.
                                if (evidence.MimeCategory == MimeCategory.Picture)
                                {
                                    if (evidence.Path != null && evidence.FileName != null)
                                    {
                                        item = new EvidenceGallery
                                        {
                                            Evidence = evidence,
                                            ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName),
                                            ShowPhoto = true,
                                            ShowIcon = false
                                        };

                                        item.ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName);
                                    }
                                    else
                                    {
                                        // !! this is a client issue and might hide a real error
                                        item = new EvidenceGallery
                                        {
                                            Evidence = evidence,
                                            ImageSource = null,
                                            ShowPhoto = false,
                                            ShowIcon = true
                                        };
                                    }
                                }
                                else 
                                {
                                    item = new EvidenceGallery
                                    {
                                        Evidence = evidence,
                                        ShowPhoto = false,
                                        ShowIcon = true
                                    };

                                    // Audio, Movie and Unknown each map to an embedded SVG; any
                                    // other non-picture category gets an icon tile with no
                                    // SvgImageSource.
                                    if (evidence.MimeCategory == MimeCategory.Audio)
                                    {
                                        item.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                                    }

                                    if (evidence.MimeCategory == MimeCategory.Movie)
                                    {
                                        item.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.video.svg");
                                    }

                                    if (evidence.MimeCategory == MimeCategory.Unknown)
                                    {
                                        item.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.file.svg");
                                    }
                                }

                                // is it already online...
                                item.ShowOnline = evidence.ID > 0;

                                // ShowOnline is true for ID > 0; tiles with ID 0 are the offline
                                // items that removal and UpdateButtons count.
                                EvidencesUI.Add(item);
                            }
                        }
                    }

                    // Raised explicitly so the binding also sees a collection that was assigned
                    // for the first time above.
                    OnPropertyChanged("EvidencesUI");
                }
            }
        }

        #endregion

        #region Buttons ... 

        // Add button...
        public override void OnAddEvidenceButtonCommand()
        {
            // The plan is saved before OnAddEvidence so current edits persist while the user is on
            // another screen.
            _planUtilService.SavePlan(Plan);
            OnAddEvidence();
        }

        // Remove button...
        public override async void OnRemoveEvidenceButtonCommand()
        {
            // The prompt counts every selected item, but only items with ID 0 are unlinked. For
            // example, 3 selected items where one has ID 5 give "remove 3" in the prompt, yet 2
            // links are removed.
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                string s = "Are you sure you wish to remove " + SelectedEvidences.Count.ToString() + " attachments from this plan ?";

                if (await MainPage.DisplayAlert("Remove Evidence", s, "Okay", "Cancel"))
                {
                    var offlineOnlyList = new List<Evidence>();

                    foreach (EvidenceGallery evidenceGallery in SelectedEvidences.Cast<EvidenceGallery>())
                    {
                        if (evidenceGallery != null && evidenceGallery.Evidence != null && evidenceGallery.Evidence.ID == 0)
                        {
                            // Only MobileID is copied into the new Evidence object passed to the
                            // removal call.
                            offlineOnlyList.Add(new Evidence { MobileID = evidenceGallery.Evidence.MobileID });
                        }
                    }

                    // Links hang off the control's data for the selected row; when there is none,
                    // nothing is unlinked, but the plan is still reloaded and the view refreshed.
                    var control_data = _customFormDataService.GetControlDataByRowSelected(Control);
 
                    if (control_data != null)
                    {
						// Now remove all offline evidence...
						_planDataService.RemovePlanCDFEvidenceLinksByMobileID(control_data.MobileID, offlineOnlyList);
					}

                    // Reload plan...
                    Plan = _planUtilService.LoadPlan(Plan.MobileID);

                    // UpdateButtons runs before SetupShowEvidence rebuilds the tiles.
                    UpdateButtons();

                    SetupShowEvidence();
                }
            }
        }

        #endregion

        /// <summary>
        /// Makes sure the selected Control has a ControlData entry for the current row, creating
        /// and saving one when missing, so links have a data MobileID to point at. It uses
        /// planMobileId as set by SetupShowEvidence.
        /// </summary>
        private void CreateEvidenceControlObject()
        {
            System.Console.WriteLine("PlanFormControlAttachmentVM - CreateEvidenceControlObject");

            var selectedFormId = _appStateHolder.CDF_FormSelectedID;
            var FormDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(planMobileId, selectedFormId);

            // I only want to create the control object if I have an attachment to link to
            // OnAddPhotoEvidence will pass this object again

            if (Control == null)
            {
                Control = new Control();
            }

            if (Control != null)
            {
                if (Control.ControlData == null)
                {
                    Control.ControlData = new List<ControlData>();
                }
            }

            // Data is created only when none exists for the selected row, so the repeated calls
            // from UpdateSelectEvidenceLinks (one per evidence) add at most one entry.
            if (_customFormDataService.GetControlDataByRowSelected(Control) == null)
            {
                System.Console.WriteLine("CreateEvidenceControlObject - AddControlData");

                // Now add control data...
                // Need to add new control data with Control.ID and ControlMobiled is Control does not have a valid id yet
                var new_cd = new ControlData();
                new_cd.ControlID = Control.ID;
                new_cd.ControlMobileID = Control.MobileID;
                new_cd.Data = "plan cdf attachment";
                new_cd.DataItems = new List<ControlDataItem>();
                new_cd.FormDataMobileID = FormDataMobileId;
                new_cd.ID = 0;
                // RowPosition is set to the selected row so that GetControlDataByRowSelected finds
                // this entry afterwards.
                new_cd.RowPosition = _appStateHolder.CDF_RowSelected;
                Control.ControlData.Add(new_cd);

                // Load me up and save me back down... doing this to get MobileID for Predicate function below...
                System.Console.WriteLine("CreateEvidenceControlObject - InsertControlData");
                _customFormDataDataService.InsertUpdateControlData(FormDataMobileId, Control.ControlData, FeatureType.Plans);

                // The control is written back so the next OnAppearing reads the version that
                // carries the new data.
                _appStateHolder.CDF_AttachmentSelectedControl = Control;
            }
        }

        // override...
        public override void UpdateLink(Evidence evidence)
        {
            // confirm the evidence is valid and has not been removed
            if (evidence != null && !evidence.IsTrashed)
            {
                // Ensures row data exists before the link is made; for an invalid or trashed
                // evidence this branch is skipped, but the reload and refresh below still run.
                CreateEvidenceControlObject();

                // confirm we have a control to play with...
                if (Control != null)
                {
                    if (Control.ControlData != null)
                    {
                        var control_data = _customFormDataService.GetControlDataByRowSelected(Control);
                        // Checking first keeps a single link row for each evidence/control-data
                        // pair, even if the same evidence arrives twice.
                        var exists = _customFormDataDataService.CheckCDFEvidenceExists(evidence.MobileID, control_data.MobileID);

                        if (!exists)
                        {
                            _customFormDataDataService.InsertPlanCDFEvidence(evidence.MobileID, control_data.MobileID);
                        }
                    }
                }    
            }

            // Reload plan...
            Plan = _planUtilService.LoadPlan(0);

            // UI refresh...
            SetupShowEvidence();            
        }

        // override...
        public override void UpdateSelectEvidenceLinks(List<Evidence> evidences)
        {
            // A null list links nothing, but the plan is still reloaded and the gallery rebuilt.
            if (evidences != null)
            {
                foreach (var evidence in evidences)
                {
                    // Null or trashed entries are skipped one by one, so the rest of the list is
                    // still linked.
                    if (evidence != null && !evidence.IsTrashed)
                    {
                        // Only the first call can create row data; later calls for the same row
                        // just find it.
                        CreateEvidenceControlObject();

                        // confirm we exist...
                        if (Control != null)
                        {
                            if (Control.ControlData != null)
                            {
                                var control_data = _customFormDataService.GetControlDataByRowSelected(Control);

                                // The existence check keeps duplicates in the incoming list from
                                // producing two link rows.
                                var exists = _customFormDataDataService.CheckCDFEvidenceExists(evidence.MobileID, control_data.MobileID);

                                if (!exists)
                                {
                                    // add the joining table...
                                    _customFormDataDataService.InsertPlanCDFEvidence(evidence.MobileID, control_data.MobileID);
                                }
                            }
                        }
                    }
                }
            }

            // Reload plan...
            Plan = _planUtilService.LoadPlan(0);

            // UI refresh...
            SetupShowEvidence();
        }

        /// <summary>
        /// Counts the selected tiles whose evidence has ID 0. For example, two selected items that
        /// both have ID &gt; 0 give a count of 0, so the remove button stays hidden even when
        /// Enabled is true.
        /// </summary>
        public override void UpdateButtons()
        {
            int attachmentCount = 0;

            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                // determine then number of local items...
                foreach (EvidenceGallery evidenceGallery in SelectedEvidences.Cast<EvidenceGallery>())
                {
                    if (evidenceGallery != null && evidenceGallery.Evidence != null && evidenceGallery.Evidence.ID == 0)
                    {
                        attachmentCount++;
                    }
                }
            }

            // Both conditions must hold: the plan must be editable and at least one offline item
            // must be selected.
            ShowRemoveButton = Enabled && attachmentCount > 0;
        }
    }
}
