// Stand-in for the e-portfolio server the app syncs with: the assessments, reviews and plans seeded
// and those the app uploads (with their feedback, visits, form answers, tasks and evidence files),
// kept in the shape the searches hand them back in, plus the support and disaster-recovery uploads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Server
{
    public partial class EportfolioServer
    {
        /// <summary>
        /// Holds assessments, reviews, plans, plan tasks, visits, evidence and feedback as
        /// in-memory JSON lists, filled at construction from the seed with their date strings moved
        /// on by the days between the seed's RecordsDay and today. Searches filter these lists by
        /// the body's UserID and day ranges, and the feedback searches page through the feedback
        /// IDs that the matching records list in Messages. Uploads clone the body, zero its
        /// *MobileID fields, take new IDs from the shared counter and replace any stored record,
        /// answering with MobileID and ServerID pairs. Evidence and support uploads write files
        /// under the data directory and answer with a new ID as text.
        /// </summary>
        private readonly List<JsonObject> _assessments = new List<JsonObject>();
        private readonly List<JsonObject> _reviews = new List<JsonObject>();
        private readonly List<JsonObject> _plans = new List<JsonObject>();
        private readonly List<JsonObject> _planTasks = new List<JsonObject>();
        private readonly List<JsonObject> _visits = new List<JsonObject>();
        private readonly List<JsonObject> _evidence = new List<JsonObject>();
        private readonly Dictionary<int, JsonObject> _feedback = new Dictionary<int, JsonObject>();

        private void MapRecords(RouteGroupBuilder api)
        {
            api.MapPost("/assessment/search", async Task<IResult> (HttpContext c) => JsonOrEmpty(Assessments(await Body(c))));
            api.MapPost("/assessment/search/Feedback/{page:int}/{size:int}", async (HttpContext c, int page, int size) =>
                Page(c, "assessment/search/Feedback", FeedbackOf(Assessments(await Body(c))), page, size));
            api.MapPost("/review/search", async (HttpContext c) =>
            {
                var body = await Body(c);
                return JsonOrEmpty(Reviews(body).Select(r =>
                {
                    var review = r.DeepClone().AsObject();
                    review["ReviewTypeDescription"] = B(body["WithReviewTypes"])
                        ? S(Seed("ReviewTypes").FirstOrDefault(t => I(t["ID"]) == I(r["ReviewTypeID"]))?["Description"]) : null;
                    return review;
                }));
            });
            api.MapPost("/review/search/Feedback/{page:int}/{size:int}", async (HttpContext c, int page, int size) =>
                Page(c, "review/search/Feedback", FeedbackOf(Reviews(await Body(c))), page, size));
            api.MapPost("/AssessmentPlan/Search", async Task<IResult> (HttpContext c) => JsonOrEmpty(Plans(await Body(c))));
            api.MapPost("/AssessmentPlan/Search/Feedback/{page:int}/{size:int}", async (HttpContext c, int page, int size) =>
                Page(c, "AssessmentPlan/Search/Feedback", FeedbackOf(Plans(await Body(c))), page, size));
            api.MapPost("/AssessmentPlanTask/Search", async (HttpContext c) =>
            {
                var body = await Body(c);
                var tasks = _plans.Where(p => I(p["LearnerID"]) == I(body["UserID"])).SelectMany(p => Items(p["Tasks"]).Select(I)).ToList();
                var from = DateTime.UtcNow.AddDays(-I(body["RangeEnd"]));
                return JsonOrEmpty(_planTasks.Where(t => tasks.Contains(I(t["ID"])) && (D(t["DueOn"]) ?? from) >= from));
            });
            api.MapGet("/user/{id:int}/Visit", (int id) => Json(List(_visits.Where(v => I(v["LearnerID"]) == id))));

            api.MapPost("/assessment", async Task<IResult> (HttpContext c) => UploadAssessment(await Body(c)));
            api.MapPost("/review", async Task<IResult> (HttpContext c) => UploadReview(await Body(c), null));
            api.MapPost("/review/{id:int}", async (HttpContext c, int id) => UploadReview(await Body(c), id));
            api.MapPost("/AssessmentPlan", async Task<IResult> (HttpContext c) => UploadPlan(await Body(c), null));
            api.MapPost("/AssessmentPlan/{id:int}", async (HttpContext c, int id) => UploadPlan(await Body(c), id));

            api.MapPost("/AssessmentPlanTask/{taskId:int}/AttachEvidenceFromTemplate/{evidenceId:int}", (int taskId, int evidenceId) =>
            {
                var task = _planTasks.FirstOrDefault(t => I(t["ID"]) == taskId);
                var evidence = _evidence.FirstOrDefault(e => I(e["ID"]) == evidenceId);
                if (task == null)
                {
                    return Error(404, -153, "Invalid assessment plan task ID");
                }
                if (evidence != null && !Items(task["TaskAttachments"]).Any(e => I(e["ID"]) == evidenceId))
                {
                    ListOf(task, "TaskAttachments").Add(evidence.DeepClone());
                }
                return Results.Text(evidence != null ? "true" : "false");
            });

            MapEvidence(api);

            api.MapPost("/support", Task<IResult> (HttpContext c) => Keep(c, "support"));
            api.MapPost("/DisasterRecovery", Task<IResult> (HttpContext c) => Keep(c, "disaster"));
        }

        /// <summary>
        /// The seed's assessments, reviews, plans, plan tasks, visits and feedback, their dates moved
        /// on by the days from the seed's RecordsDay to today, so that the range searches find them.
        /// </summary>
        private void LoadRecords()
        {
            var shift = DateTime.UtcNow.Date - (D(_seed["RecordsDay"]) ?? DateTime.UtcNow.Date);
            foreach (var (records, list) in new[] { (_assessments, "Assessments"), (_reviews, "Reviews"), (_plans, "Plans"), (_planTasks, "PlanTasks"), (_visits, "Visits") })
            {
                records.AddRange(Seed(list).Select(r => Shifted(r.DeepClone().AsObject(), shift)));
            }
            foreach (var feedback in Seed("Feedback"))
            {
                _feedback[I(feedback["ID"])] = Shifted(feedback.DeepClone().AsObject(), shift);
            }
        }

        private static JsonObject Shifted(JsonObject record, TimeSpan shift)
        {
            foreach (var name in record.Select(p => p.Key).ToList())
            {
                if (Regex.IsMatch(S(record[name]) ?? "", @"^\d{4}-\d\d-\d\dT"))
                {
                    record[name] = D(record[name]).Value.Add(shift).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                }
            }
            return record;
        }

        #region Searches

        private IEnumerable<JsonObject> Assessments(JsonNode body)
        {
            var from = DateTime.UtcNow.AddDays(-I(body["RangeEnd"]));
            return _assessments.Where(a => I(a["LearnerID"]) == I(body["UserID"])
                && new[] { D(a["CreatedOn"]), D(a["Deadline"]), D(a["StartOn"]) }.Max() >= from);
        }

        private IEnumerable<JsonObject> Reviews(JsonNode body)
        {
            return _reviews.Where(r => I(r["LearnerID"]) == I(body["UserID"]) && InRange(D(r["ScheduledFor"]) ?? D(r["CreatedOn"]), body));
        }

        private IEnumerable<JsonObject> Plans(JsonNode body)
        {
            return _plans.Where(p => I(p["LearnerID"]) == I(body["UserID"]) && InRange(D(p["AssessmentPlanOn"]), body));
        }

        /// <summary>
        /// RangeStart days back to RangeEnd days ahead; a record with no date is always in range.
        /// </summary>
        private static bool InRange(DateTime? date, JsonNode body)
        {
            return date == null || (date >= DateTime.UtcNow.AddDays(-I(body["RangeStart"])) && date <= DateTime.UtcNow.AddDays(I(body["RangeEnd"])));
        }

        private List<JsonObject> FeedbackOf(IEnumerable<JsonObject> records)
        {
            return records.SelectMany(r => Items(r["Messages"]).Select(I)).Distinct().OrderBy(id => id)
                .Where(_feedback.ContainsKey).Select(id => _feedback[id]).ToList();
        }

        /// <summary>
        /// One page of a feedback search: 204 past the last page, otherwise the page with a Link
        /// header whose "next" (absolute, as the app strips its own base from it) is there while
        /// more follow.
        /// </summary>
        private static IResult Page(HttpContext c, string path, List<JsonObject> all, int page, int size)
        {
            var items = all.Skip(Math.Max(page - 1, 0) * size).Take(size).ToList();
            if (size < 1 || items.Count == 0)
            {
                return Results.NoContent();
            }
            var url = $"{c.Request.Scheme}://{c.Request.Host}{Mobile}/{path}/";
            var link = $"<{url}1/{size}>; rel=\"first\"";
            if (page * size < all.Count)
            {
                link += $", <{url}{page + 1}/{size}>; rel=\"next\"";
            }
            c.Response.Headers["Link"] = link;
            return Json(List(items));
        }

        #endregion

        #region Uploads

        private IResult UploadAssessment(JsonNode body)
        {
            var old = _assessments.FirstOrDefault(a => I(body["ID"]) > 0 && I(a["ID"]) == I(body["ID"]));
            if (I(body["ID"]) > 0 && old == null)
            {
                return Error(400, -216, "Invalid assessment id");
            }
            var id = old == null ? NextId() : I(old["ID"]);
            // Messages and Feedbacks carry the same list; a new assessment may fill only Feedbacks.
            var messages = SaveFeedback(Items(body["Messages"]).Any() ? Items(body["Messages"]) : Items(body["Feedbacks"]), out var feedbackIds);

            var assessment = Stored(body, id, old);
            assessment["Messages"] = feedbackIds;
            assessment.Remove("Feedbacks");
            foreach (var criteria in Items(assessment["Criteria"]))
            {
                var before = Items(old?["Criteria"]).FirstOrDefault(o => I(o["ID"]) == I(criteria["ID"]));
                criteria["Attachments"] = Attachments(before?["Attachments"], criteria["Attachments"]);
            }
            NewIds(assessment["WrittenQuestionAnswers"]);
            NewIds(assessment["DocumentVersions"]);
            Replace(_assessments, old, assessment);

            return Json(new JsonObject { ["MobileID"] = I(body["MobileID"]), ["ServerID"] = id, ["Messages"] = messages });
        }

        private IResult UploadReview(JsonNode body, int? pathId)
        {
            var old = _reviews.FirstOrDefault(r => I(r["ID"]) == pathId);
            if (pathId != null && old == null)
            {
                return Error(400, -253, "Invalid review id");
            }
            var id = old == null ? NextId() : pathId.Value;
            var response = new JsonObject { ["Messages"] = SaveFeedback(Items(body["Messages"]), out var feedbackIds) };

            var review = Stored(body, id, old);
            review["Messages"] = feedbackIds;
            review["FormData"] = FormData(body["CustomFormData"], id, old?["FormData"], response, out var forms);
            review["Forms"] = forms;
            review.Remove("CustomFormData");
            SaveVisit(body, review, response);
            NewIds(review["ReviewUnits"]);
            Replace(_reviews, old, review);

            response["MobileID"] = I(body["MobileID"]);
            response["ServerID"] = id;
            return Json(response);
        }

        private IResult UploadPlan(JsonNode body, int? pathId)
        {
            var old = _plans.FirstOrDefault(p => I(p["ID"]) == pathId);
            if (pathId != null && old == null)
            {
                return Error(400, -242, "Invalid Assessment Plan ID");
            }
            var id = old == null ? NextId() : pathId.Value;
            var response = new JsonObject { ["Messages"] = SaveFeedback(Items(body["Messages"]), out var feedbackIds) };

            var plan = Stored(body, id, old);
            plan["Messages"] = feedbackIds;
            plan["CustomFormData"] = FormData(body["CustomFormData"], id, old?["CustomFormData"], response, out var forms);
            plan["Forms"] = forms;
            SaveVisit(body, plan, response);

            var taskIds = new JsonArray();
            var taskEchoes = new JsonArray();
            foreach (var upload in Items(body["Tasks"]))
            {
                var before = _planTasks.FirstOrDefault(t => I(upload["ID"]) > 0 && I(t["ID"]) == I(upload["ID"]));
                var task = Device(upload.DeepClone()).AsObject();
                task["ID"] = before == null ? NextId() : I(before["ID"]);
                task["TaskAttachments"] = Attachments(before?["TaskAttachments"], upload["TaskAttachments"]);
                task.Remove("ElementObjects");
                Replace(_planTasks, before, task);
                taskIds.Add(I(task["ID"]));
                taskEchoes.Add(Echo(upload["MobileID"], I(task["ID"])));
            }
            plan["Tasks"] = taskIds;
            Replace(_plans, old, plan);

            response["MobileID"] = I(body["MobileID"]);
            response["ServerID"] = id;
            response["Tasks"] = taskEchoes;
            return Json(response);
        }

        /// <summary>
        /// An uploaded record as a search returns it: the server ID, none of the device's own IDs or
        /// feedback links, not sync-ready, and the evidence attached to it so far.
        /// </summary>
        private static JsonObject Stored(JsonNode upload, int id, JsonObject old)
        {
            var record = Device(upload.DeepClone()).AsObject();
            record["ID"] = id;
            record["SyncReady"] = false;
            foreach (var link in new[] { "AssessorFeedback", "LearnerFeedback", "EmployerFeedback" })
            {
                record.Remove(link);
            }
            record["Attachments"] = Attachments(old?["Attachments"], upload["Attachments"]);
            return record;
        }

        /// <summary>
        /// Evidence already attached on the server plus the uploaded entries that already carry a
        /// server ID (new files arrive through the evidence endpoints).
        /// </summary>
        private static JsonArray Attachments(JsonNode stored, JsonNode uploaded)
        {
            var all = Items(stored).ToList();
            all.AddRange(Items(uploaded).Where(e => I(e["ID"]) > 0 && !all.Any(s => I(s["ID"]) == I(e["ID"]))).Select(e => Device(e.DeepClone())));
            return List(all);
        }

        private JsonArray SaveFeedback(IEnumerable<JsonNode> feedback, out JsonArray ids)
        {
            ids = new JsonArray();
            var echoes = new JsonArray();
            foreach (var item in feedback.Where(f => f != null))
            {
                var id = _feedback.ContainsKey(I(item["ID"])) ? I(item["ID"]) : NextId();
                var stored = Device(item.DeepClone()).AsObject();
                stored["ID"] = id;
                stored["ServerID"] = id;
                _feedback[id] = stored;
                ids.Add(id);
                echoes.Add(Echo(item["MobileID"], id));
            }
            return echoes;
        }

        private void SaveVisit(JsonNode body, JsonObject record, JsonObject response)
        {
            if (body["AssociatedVisit"] is JsonObject upload)
            {
                var old = _visits.FirstOrDefault(v => I(upload["ID"]) > 0 && I(v["ID"]) == I(upload["ID"]));
                var visit = Device(upload.DeepClone()).AsObject();
                visit["ID"] = old == null ? NextId() : I(old["ID"]);
                Replace(_visits, old, visit);
                record["VisitID"] = visit["ID"].DeepClone();
                response["Visit"] = Echo(upload["MobileID"], I(visit["ID"]));
            }
            record.Remove("AssociatedVisit");
        }

        /// <summary>
        /// The uploaded form answers (forms, sections, fields, table columns) as the download's
        /// CustomFormData with its ControlData, echoing each answer's and option's device ID.
        /// </summary>
        private JsonArray FormData(JsonNode uploads, int objectId, JsonNode old, JsonObject response, out JsonArray forms)
        {
            var fieldData = new JsonArray();
            var fieldItems = new JsonArray();
            var oldData = Items(old).SelectMany(f => Items(f["ControlData"])).ToList();
            forms = new JsonArray();
            var result = new JsonArray();
            foreach (var form in Items(uploads))
            {
                var controlData = new JsonArray();
                foreach (var field in Items(form["SectionDataItems"]).SelectMany(s => Items(s["FieldDataItems"])))
                {
                    foreach (var answer in new[] { field }.Concat(Items(field["ColumnDataItems"])))
                    {
                        var id = I(answer["DataID"]) > 0 ? I(answer["DataID"]) : NextId();
                        fieldData.Add(Echo(answer["MobileDataID"], id));
                        var options = new JsonArray();
                        foreach (var option in Items(answer["DataItems"]))
                        {
                            var optionId = I(option["ID"]) > 0 ? I(option["ID"]) : NextId();
                            fieldItems.Add(Echo(option["MobileID"], optionId));
                            options.Add(new JsonObject { ["ID"] = optionId, ["OptionID"] = I(option["OptionID"]) });
                        }
                        controlData.Add(new JsonObject
                        {
                            ["ID"] = id,
                            ["ControlID"] = I(answer["ID"]),
                            ["Data"] = answer["Data"]?.DeepClone(),
                            ["RowPosition"] = I(answer["RowPosition"]),
                            ["DataItems"] = options,
                            ["Attachments"] = List(Items(oldData.FirstOrDefault(d => I(d["ID"]) == id)?["Attachments"]))
                        });
                    }
                }
                forms.Add(I(form["ID"]));
                result.Add(new JsonObject
                {
                    ["FormID"] = I(form["ID"]),
                    ["ObjectID"] = objectId,
                    ["PublicationTypeID"] = I(Seed("CustomForms").FirstOrDefault(f => I(f["ID"]) == I(form["ID"]))?["PublishOptionID"]),
                    ["ControlData"] = controlData
                });
            }
            response["CustomForm"] = new JsonObject { ["FieldData"] = fieldData, ["FieldItems"] = fieldItems };
            return result;
        }

        private void NewIds(JsonNode list)
        {
            foreach (var item in Items(list).Where(i => I(i["ID"]) <= 0))
            {
                item["ID"] = NextId();
            }
        }

        private int NextId()
        {
            return ++_nextId;
        }

        private static JsonObject Echo(JsonNode mobileId, int serverId)
        {
            return new JsonObject { ["MobileID"] = I(mobileId), ["ServerID"] = serverId };
        }

        private static void Replace(List<JsonObject> list, JsonObject old, JsonObject record)
        {
            list.Remove(old);
            list.Add(record);
        }

        #endregion

        #region Evidence

        private void MapEvidence(RouteGroupBuilder api)
        {
            api.MapPost("/Evidence", Task<IResult> (HttpContext c) => SaveEvidence(c, I(SessionUser(c)["ID"]), null));
            api.MapPost("/User/{id:int}/Evidence", (HttpContext c, int id) =>
                User(id) == null ? Task.FromResult(Error(404, -73, "User not found")) : SaveEvidence(c, id, null));
            api.MapPost("/Message/{id:int}/Evidence", (HttpContext c, int id) =>
                !_feedback.ContainsKey(id) ? Task.FromResult(Error(404, -187, "Invalid message")) : SaveEvidence(c, I(_feedback[id]["ToUserID"]), null));

            api.MapPost("/Assessment/{id:int}/Evidence", (HttpContext c, int id) =>
                Attach(c, _assessments, id, a => a, "Attachments"));
            api.MapPost("/Assessment/{id:int}/criteria/{ruleId:int}/Evidence", (HttpContext c, int id, int ruleId) =>
                Attach(c, _assessments, id, a => Items(a["Criteria"]).OfType<JsonObject>().FirstOrDefault(r => I(r["ID"]) == ruleId), "Attachments"));

            foreach (var (path, records, formData) in new[] { ("Review", _reviews, "FormData"), ("AssessmentPlan", _plans, "CustomFormData") })
            {
                api.MapPost($"/{path}/{{id:int}}/Evidence", (HttpContext c, int id) => Attach(c, records, id, r => r, "Attachments"));
                api.MapPost($"/{path}/{{id:int}}/FieldData/{{controlId:int}}/Evidence", (HttpContext c, int id, int controlId) =>
                    Attach(c, records, id, r => Answer(r[formData], controlId, d => I(d["RowPosition"]) <= 0), "Attachments"));
                api.MapPost($"/{path}/{{id:int}}/ColumnData/{{controlId:int}}/{{row:int}}/Evidence", (HttpContext c, int id, int controlId, int row) =>
                    Attach(c, records, id, r => Answer(r[formData], controlId, d => I(d["RowPosition"]) == row), "Attachments"));
            }

            api.MapPost("/AssessmentPlanTask/{id:int}/Evidence", (HttpContext c, int id) =>
            {
                var task = _planTasks.FirstOrDefault(t => I(t["ID"]) == id);
                var plan = _plans.FirstOrDefault(p => Items(p["Tasks"]).Any(t => I(t) == id));
                return task == null ? Task.FromResult(Error(404, -153, "Invalid assessment plan task ID"))
                    : SaveEvidence(c, I(plan?["LearnerID"]), ListOf(task, "TaskAttachments"));
            });
        }

        private static JsonObject Answer(JsonNode formData, int controlId, Func<JsonNode, bool> row)
        {
            return Items(formData).SelectMany(f => Items(f["ControlData"])).OfType<JsonObject>()
                .FirstOrDefault(d => I(d["ControlID"]) == controlId && row(d));
        }

        /// <summary>
        /// Stores the file as evidence of the record's learner and adds it to the list named on the
        /// part of the record that <paramref name="part"/> picks.
        /// </summary>
        private Task<IResult> Attach(HttpContext c, List<JsonObject> records, int id, Func<JsonObject, JsonObject> part, string list)
        {
            var record = records.FirstOrDefault(r => I(r["ID"]) == id);
            var target = record == null ? null : part(record);
            return target == null ? Task.FromResult(Error(404, -93, "Evidence record not recognised/found"))
                : SaveEvidence(c, I(record["LearnerID"]), ListOf(target, list));
        }

        /// <summary>
        /// The multipart upload's file is written under data/evidence and answered with the new
        /// evidence ID as bare text.
        /// </summary>
        private async Task<IResult> SaveEvidence(HttpContext c, int userId, JsonArray target)
        {
            var file = (await Parts(c)).FirstOrDefault(p => p.Content != null);
            if (file.Content == null)
            {
                return Error(400, -90, "File not recognised/found");
            }
            var id = NextId();
            var extension = Path.GetExtension(file.FileName ?? "");
            Directory.CreateDirectory(Path.Combine(_dataDirectory, "evidence"));
            await File.WriteAllBytesAsync(Path.Combine(_dataDirectory, "evidence", id + extension), file.Content);

            var type = file.ContentType ?? "application/octet-stream";
            var evidence = new JsonObject
            {
                ["ID"] = id,
                ["UserID"] = userId,
                ["CreatorID"] = I(SessionUser(c)["ID"]),
                ["FileName"] = id + extension,
                ["Description"] = file.FileName,
                ["Extension"] = extension,
                ["ContentType"] = type,
                ["MIMECategory"] = type.StartsWith("image/") ? "Picture" : type.StartsWith("video/") ? "Movie"
                    : type.StartsWith("audio/") ? "Audio" : type == "application/pdf" ? "PDF" : "Unknown",
                ["Size"] = file.Content.Length,
                ["CreatedOn"] = DateTime.UtcNow,
                ["Status"] = 3
            };
            _evidence.Add(evidence);
            target?.Add(evidence.DeepClone());
            return Results.Text(id.ToString());
        }

        /// <summary>
        /// Support tickets and disaster-recovery logs: every part (or the whole body when it is not
        /// multipart) is written to a numbered folder under data/{kind}, whose number is answered.
        /// </summary>
        private async Task<IResult> Keep(HttpContext c, string kind)
        {
            var id = NextId();
            var folder = Path.Combine(_dataDirectory, kind, id.ToString());
            Directory.CreateDirectory(folder);
            var parts = await Parts(c);
            for (var i = 0; i < parts.Count; i++)
            {
                var name = Path.GetFileName(parts[i].FileName ?? parts[i].Name ?? "");
                await File.WriteAllBytesAsync(Path.Combine(folder, $"{i}-{(name.Length > 0 ? name : "body")}"), parts[i].Content);
            }
            return Results.Text(id.ToString());
        }

        /// <summary>
        /// The parts of a multipart body read as sent (a part whose file name is empty still counts
        /// as the file), or the whole body as one part.
        /// </summary>
        private static async Task<List<(string Name, string FileName, string ContentType, byte[] Content)>> Parts(HttpContext c)
        {
            var parts = new List<(string, string, string, byte[])>();
            MediaTypeHeaderValue.TryParse(c.Request.ContentType, out var mediaType);
            var boundary = HeaderUtilities.RemoveQuotes(mediaType?.Boundary ?? default).Value;
            if (string.IsNullOrEmpty(boundary))
            {
                var body = new MemoryStream();
                await c.Request.Body.CopyToAsync(body);
                parts.Add((null, null, c.Request.ContentType, body.ToArray()));
                return parts;
            }
            var reader = new MultipartReader(boundary, c.Request.Body);
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition);
                var content = new MemoryStream();
                await section.Body.CopyToAsync(content);
                parts.Add((HeaderUtilities.RemoveQuotes(disposition?.Name ?? default).Value,
                    HeaderUtilities.RemoveQuotes(disposition?.FileName ?? default).Value, section.ContentType, content.ToArray()));
            }
            return parts;
        }

        #endregion
    }
}
