/*
 * Describes a plan task ready for upload: its local and server IDs, method, evidence and
 * assessment kinds, optional template and form links, schedule, and the units, elements,
 * attachments and criteria it covers.
 */
using Meldaro.Enums;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Models.Models.Interfaces
{
    public interface IPlanTaskUpload
    {
        int MobileID { get; set; }
        int ID { get; set; }
        int MethodID { get; set; }
        EvidenceType EvidenceType { get; set; }
        int? WrittenQuestionFormID { get; set; }
        AssessmentType AssessmentType { get; set; }
        PlanTaskType Type { get; set; }
        int? AssessmentTemplateID { get; set; }
        int? TemplateLearningAimID { get; set; }
        string Description { get; set; }
        PlanTaskStartBy StartedBy { get; set; }
        /// <summary>
        /// StartOn and DueOn are nullable, so a task may have no start or due date.
        /// </summary>
        DateTime? StartOn { get; set; }
        DateTime? DueOn { get; set; }
        List<string> Units { get; set; }
        List<int> Elements { get; set; }
        /// <summary>
        /// Elements holds integer IDs, while ElementObjects carries full Element models next to
        /// them.
        /// </summary>
        List<Element> ElementObjects { get; set; }
        List<Evidence> TaskAttachments { get; set; }
        List<Database.Rule> Criteria { get; set; }
    }
}
