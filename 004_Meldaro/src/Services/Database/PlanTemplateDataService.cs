/*
 * Keeps plan templates and their evidence attachments in the local database. Templates are read by
 * ID, by owning user for user templates, or by organisation for centre templates, and their form
 * links are returned as custom form IDs. InsertUpdatePlanTemplates adds only templates whose ID is
 * not yet stored. It stamps each new template with the current organisation from the app state and
 * links the template's saved attachments by evidence MobileID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Services.Database
{
    public class PlanTemplateDataService : IPlanTemplateDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IEvidenceDataService _evidenceDataService;
        private SQLite.TableQuery<PlanTemplate> PlanTemplate => _connection.DbMain.PlanTemplate;
        private SQLite.TableQuery<PlanTemplateForm> PlanTemplateForm => _connection.DbMain.PlanTemplateForm;
        private SQLite.TableQuery<PlanTemplateEvidence> PlanTemplateEvidence => _connection.DbMain.PlanTemplateEvidence;

        public PlanTemplateDataService(IDatabaseConnectionService databaseConnectionService, 
            IAppStateHolder appStateHolder,
            IEvidenceDataService evidenceDataService)
        {
            _appStateHolder = appStateHolder;
            _connection = databaseConnectionService;
            _evidenceDataService = evidenceDataService;
        }


        /// <summary>
        /// Looks up by the ID of the given object and returns null for a null argument or when
        /// nothing matches.
        /// </summary>
        public PlanTemplate GetPlanTemplateById(PlanTemplate planTemplate)
        {
            if (planTemplate != null)
            {
                return PlanTemplate.FirstOrDefault(at => at.ID == planTemplate.ID);
            }
            return null;
        }

        public List<PlanTemplate> GetMyTemplatesByUserId(int userId)
        {
            return PlanTemplate.Where(at => at.UserID == userId && at.Type == Enums.PlanTemplateType.User).ToList();
        }

        /// <summary>
        /// Returns the CustomFormID of each form link in the order the rows are read; a template
        /// without links gives an empty list.
        /// </summary>
        public List<int> GetTemplateFormsByTemplateId(int templateId)
        {
            var planTemplateForms = PlanTemplateForm.Where(ptf => ptf.PlanTemplateID == templateId).ToList();
            List<int> ecfIds = new List<int>();
            foreach (var planTemplateForm in planTemplateForms)
            {
                ecfIds.Add(planTemplateForm.CustomFormID);
            }

            return ecfIds;
        }

        public List<PlanTemplate> GetCentreTemplatesByOrganisationId(int organisationId)
        {
            return PlanTemplate.Where(at => at.TemplateOrganisationID == organisationId && at.Type == Enums.PlanTemplateType.Centre).ToList();
        }

        /// <summary>
        /// Templates already present by ID are skipped entirely, so their fields and attachment
        /// links are not refreshed by this call.
        /// </summary>
        public void InsertUpdatePlanTemplates(List<PlanTemplate> planTemplates)
        {
            if (planTemplates != null)
            {
                foreach (var planTemplate in planTemplates)
                {
                    if (GetPlanTemplateById(planTemplate) == null)
                    {
                        InsertPlanTemplate(planTemplate);
                        // Link rows already stored under this template ID are cleared before its
                        // attachments are linked, so the new template starts with only its own
                        // attachments.
                        PlanTemplateEvidence.Delete(a => a.PlanTemplateID == planTemplate.ID);
                        var attachments = planTemplate.Attachments;
                        if (attachments is not null && attachments.Count > 0)
                        {
                            foreach (var evidence in attachments)
                            {
                                _evidenceDataService.InsertUpdateEvidence(evidence);
                                InsertPlanTemplateEvidence(planTemplate.ID, evidence.MobileID);
                            }
                        }
                    }
                }
            }
        }

        private void InsertPlanTemplate(PlanTemplate planTemplate)
        {
            // The organisation stored with a new template is the current one from the app state,
            // overwriting any incoming value; GetCentreTemplatesByOrganisationId filters on this
            // field.
            planTemplate.TemplateOrganisationID = _appStateHolder.OrganisationID;
            _connection.DbMain.Insert(planTemplate);
        }

        /// <summary>
        /// Adds a link without checking for an existing pair; an ID of 0 or less on either side
        /// adds nothing.
        /// </summary>
        private void InsertPlanTemplateEvidence(int planTemplateId, int evidenceMobileId)
        {
            if (evidenceMobileId > 0 && planTemplateId > 0)
            {
                var _newPlanTemplateEvidence = new PlanTemplateEvidence { PlanTemplateID = planTemplateId, EvidenceMobileID = evidenceMobileId };
                _connection.DbMain.Insert(_newPlanTemplateEvidence);
            }
        }

        public PlanTemplate GetPlanTemplateByID(int templateId)
        {
            return PlanTemplate.FirstOrDefault(e => e.ID == templateId);
        }


        /// <summary>
        /// Any link for which GetEvidenceByMobileIDExcludeTrashed returns null is left out, and a
        /// template without links gives an empty list.
        /// </summary>
        public List<Evidence> GetPlanTemplateEvidenceByTemplateID(int templateId)
        {
            var evidences = new List<Evidence>();
            var tempEvidences = PlanTemplateEvidence.Where(e => e.PlanTemplateID == templateId).ToList();
            if (tempEvidences is not null)
            {
                foreach (var templateEvidence in tempEvidences)
                {
                    var evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(templateEvidence.EvidenceMobileID);
                    if (evidence is not null)
                    {
                        evidences.Add(evidence);
                    }
                }
            }
            return evidences;
        }
    }
}
