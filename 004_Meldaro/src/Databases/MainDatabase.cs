/*
 * Opens the SQLite database file for one server type and user, brings its schema up to version 5,
 * and exposes one query property per table. The constructor builds the path with GetPath and hands
 * it and the key to the base Database. It then connects and either builds the whole schema for a
 * new file or runs the numbered upgrade steps from the stored version. Each upgrade pairs an
 * AlterTable method, which runs raw SQL and logs SQLite errors instead of throwing, with a
 * CreateTables method that creates tables and stores the new version. All work goes through the
 * base class's Connection, and version changes and caught errors become rows in the Log table.
 */
using System;
using System.IO;

using Meldaro.Configuration.Enums;

using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Classroom = Meldaro.Models.Database.Classroom;
using File = System.IO.File;
using Rule = Meldaro.Models.Database.Rule;
using RuleCategory = Meldaro.Models.Database.RuleCategory;

using SQLite;

namespace Meldaro.Databases
{
    /// <summary>
    /// Main database
    /// </summary>
    public class MainDatabase : Database
    {
        /// <summary>
        /// Each getter builds a new sqlite-net TableQuery over the shared Connection on every
        /// access. The query is deferred, so no SQL runs until it is enumerated or a method such as
        /// Count or First is called. The same pattern holds for every table property below.
        /// </summary>
        public TableQuery<Log> Log { get => this.Connection.Table<Log>(); }
        /// <summary>
        /// The type name is written out in full because, inside namespace Meldaro.Databases, the
        /// plain name Configuration first finds the Meldaro.Configuration namespace. C# searches
        /// enclosing namespaces before the file's using directives.
        /// </summary>
        public TableQuery<Models.Database.Configuration> Configuration { get => this.Connection.Table<Models.Database.Configuration>(); }
        public TableQuery<User> User { get => this.Connection.Table<User>(); }
        public TableQuery<UserRole> UserRole { get => this.Connection.Table<UserRole>(); }
        public TableQuery<UserParent> UserParent { get => this.Connection.Table<UserParent>(); }
        public TableQuery<UserSettings> UserSettings { get => this.Connection.Table<UserSettings>(); }
        public TableQuery<UserAppSettings> UserAppSettings { get => this.Connection.Table<UserAppSettings>(); }
        public TableQuery<UserCustomForms> UserCustomForms { get => this.Connection.Table<UserCustomForms>(); }
        public TableQuery<Role> Role { get => this.Connection.Table<Role>(); }
        public TableQuery<RolePermissionArg> RolePermissionArg { get => this.Connection.Table<RolePermissionArg>(); }
        public TableQuery<RolePermission> RolePermission { get => this.Connection.Table<RolePermission>(); }
        public TableQuery<RoleProperty> RoleProperty { get => this.Connection.Table<RoleProperty>(); }
        public TableQuery<Organisation> Organisation { get => this.Connection.Table<Organisation>(); }
        public TableQuery<OrganisationSetting> OrganisationSetting { get => this.Connection.Table<OrganisationSetting>(); }
        public TableQuery<OrganisationTerminology> OrganisationTerminology { get => this.Connection.Table<OrganisationTerminology>(); }
        public TableQuery<Classroom> Classroom { get => this.Connection.Table<Classroom>(); }
        public TableQuery<ClassroomMethods> ClassroomMethods { get => this.Connection.Table<ClassroomMethods>(); }
        public TableQuery<Method> Method { get => this.Connection.Table<Method>(); }
        public TableQuery<MethodSettings> MethodSettings { get => this.Connection.Table<MethodSettings>(); }
        public TableQuery<MethodCategory> MethodCategory { get => this.Connection.Table<MethodCategory>(); }
        public TableQuery<LearnerStatus> LearnerStatus { get => this.Connection.Table<LearnerStatus>(); }
        public TableQuery<Permission> Permission { get => this.Connection.Table<Permission>(); }
        public TableQuery<Setting> Setting { get => this.Connection.Table<Setting>(); }
        public TableQuery<SettingType> SettingType { get => this.Connection.Table<SettingType>(); }

        public TableQuery<Evidence> Evidence { get => this.Connection.Table<Evidence>(); }

        public TableQuery<Standard> Standard { get => this.Connection.Table<Standard>(); }
        public TableQuery<UnitStandard> UnitStandard { get => this.Connection.Table<UnitStandard>(); }
        public TableQuery<Unit> Unit { get => this.Connection.Table<Unit>(); }
        public TableQuery<Element> Element { get => this.Connection.Table<Element>(); }
        public TableQuery<Rule> Rule { get => this.Connection.Table<Rule>(); }
        public TableQuery<RuleCategory> RuleCategory { get => this.Connection.Table<RuleCategory>(); }
        public TableQuery<LearningAim> LearningAim { get => this.Connection.Table<LearningAim>(); }
        public TableQuery<LearningAimUnit> LearningAimUnit { get => this.Connection.Table<LearningAimUnit>(); }
        public TableQuery<LearningAimRule> LearningAimRule { get => this.Connection.Table<LearningAimRule>(); }
        public TableQuery<DeviceFile> DeviceFile { get => this.Connection.Table<DeviceFile>(); }
        public TableQuery<Thumbnail> Thumbnail { get => this.Connection.Table<Thumbnail>(); }

        public TableQuery<Assessment> Assessment { get => this.Connection.Table<Assessment>(); }
        public TableQuery<AssessmentCriteria> AssessmentCriteria { get => this.Connection.Table<AssessmentCriteria>(); }
        /// <summary>
        /// Reads the AssessmentCriteriaAttachment table, which CreateTables creates together with
        /// Assessment and AssessmentCriteria.
        /// </summary>
        public TableQuery<AssessmentCriteriaAttachment> AssessmentCriteriaEvidence { get => this.Connection.Table<AssessmentCriteriaAttachment>(); }
        public TableQuery<AssessmentDocumentVersion> AssessmentDocumentVersion { get => this.Connection.Table<AssessmentDocumentVersion>(); }
        public TableQuery<AssessmentEvidence> AssessmentEvidence { get => this.Connection.Table<AssessmentEvidence>(); }
        public TableQuery<AssessmentFeedback> AssessmentFeedback { get => this.Connection.Table<AssessmentFeedback>(); }
        public TableQuery<AssessmentSecondaryMethods> AssessmentSecondaryMethods { get => this.Connection.Table<AssessmentSecondaryMethods>(); }
        public TableQuery<AssessmentTaskEvidence> AssessmentTaskEvidence { get => this.Connection.Table<AssessmentTaskEvidence>(); }


        public TableQuery<AssessmentTemplate> AssessmentTemplate { get => this.Connection.Table<AssessmentTemplate>(); }
        public TableQuery<AssessmentTemplateCriteria> AssessmentTemplateCriteria { get => this.Connection.Table<AssessmentTemplateCriteria>(); }
        public TableQuery<AssessmentTemplateSecondaryMethods> AssessmentTemplateSecondaryMethods { get => this.Connection.Table<AssessmentTemplateSecondaryMethods>(); }


        public TableQuery<Feedback> Feedback { get => this.Connection.Table<Feedback>(); }
        public TableQuery<FeedbackEvidence> FeedbackEvidence { get => this.Connection.Table<FeedbackEvidence>(); }

        /// <summary>
        /// The Review and Control groups below are created by CreateTables2, so they exist from
        /// version 2 on. ReviewType and the two allowed-review-type tables come from CreateTables3.
        /// </summary>
        public TableQuery<Review> Review { get => this.Connection.Table<Review>(); }
        public TableQuery<ReviewCompletedAssessment> ReviewCompletedAssessment { get => this.Connection.Table<ReviewCompletedAssessment>(); }
        public TableQuery<ReviewCompletedUnit> ReviewCompletedUnit { get => this.Connection.Table<ReviewCompletedUnit>(); }
        public TableQuery<ReviewFeedback> ReviewFeedback { get => this.Connection.Table<ReviewFeedback>(); }
        public TableQuery<ReviewFormData> ReviewFormData { get => this.Connection.Table<ReviewFormData>(); }
        public TableQuery<ReviewForm> ReviewForm { get => this.Connection.Table<ReviewForm>(); }
        public TableQuery<ReviewUnit> ReviewUnit { get => this.Connection.Table<ReviewUnit>(); }

        public TableQuery<ReviewType> ReviewType { get => this.Connection.Table<ReviewType>(); }
        public TableQuery<CustomFormAllowedReviewType> CustomFormAllowedReviewType { get => this.Connection.Table<CustomFormAllowedReviewType>(); }
        public TableQuery<ControlAllowedReviewType> ControlAllowedReviewType { get => this.Connection.Table<ControlAllowedReviewType>(); }
        public TableQuery<ReviewEvidence> ReviewEvidence { get => this.Connection.Table<ReviewEvidence>(); }

        public TableQuery<Control> Control { get => this.Connection.Table<Control>(); }
        public TableQuery<ControlData> ControlData { get => this.Connection.Table<ControlData>(); }
        public TableQuery<ControlDataEvidence> ControlDataEvidence { get => this.Connection.Table<ControlDataEvidence>(); }
        public TableQuery<ControlDataItem> ControlDataItem { get => this.Connection.Table<ControlDataItem>(); }
        public TableQuery<ControlItem> ControlItem { get => this.Connection.Table<ControlItem>(); }
        public TableQuery<ControlSetting> ControlSetting { get => this.Connection.Table<ControlSetting>(); }
        public TableQuery<CustomForm> CustomForm { get => this.Connection.Table<CustomForm>(); }
        public TableQuery<FormData> FormData { get => this.Connection.Table<FormData>(); }

        public TableQuery<DocumentVersion> DocumentVersion { get => this.Connection.Table<DocumentVersion>(); }

        public TableQuery<WrittenQuestion> WrittenQuestion { get => this.Connection.Table<WrittenQuestion>(); }
        public TableQuery<WrittenQuestionAnswer> WrittenQuestionAnswer { get => this.Connection.Table<WrittenQuestionAnswer>(); }
        public TableQuery<WrittenQuestionCriteria> WrittenQuestionCriteria { get => this.Connection.Table<WrittenQuestionCriteria>(); }
        public TableQuery<WrittenQuestionForm> WrittenQuestionForm { get => this.Connection.Table<WrittenQuestionForm>(); }


        /// <summary>
        /// Visit is created with version 2. Outcome and all the plan tables come from
        /// CreateTables4. On an upgrade, Plan and PlanEvidence are dropped first and made again, so
        /// rows they held before version 4 do not survive.
        /// </summary>
        public TableQuery<Visit> Visit { get => this.Connection.Table<Visit>(); }
        public TableQuery<Outcome> Outcome { get => this.Connection.Table<Outcome>(); }
        public TableQuery<Plan> Plan { get => this.Connection.Table<Plan>(); }
        public TableQuery<PlanEvidence> PlanEvidence { get => this.Connection.Table<PlanEvidence>(); }
        public TableQuery<PlanForm> PlanForm { get => this.Connection.Table<PlanForm>(); }
        public TableQuery<PlanFormData> PlanFormData { get => this.Connection.Table<PlanFormData>(); }
        public TableQuery<PlanTask> PlanTask { get => this.Connection.Table<PlanTask>(); }
        public TableQuery<PlanTaskCriteria> PlanTaskCriteria { get => this.Connection.Table<PlanTaskCriteria>(); }
        public TableQuery<PlanTaskElements> PlanTaskElements { get => this.Connection.Table<PlanTaskElements>(); }
        public TableQuery<PlanTaskEvidence> PlanTaskEvidence { get => this.Connection.Table<PlanTaskEvidence>(); }
        public TableQuery<PlanTaskUnits> PlanTaskUnits { get => this.Connection.Table<PlanTaskUnits>(); }

        public TableQuery<PlanTemplate> PlanTemplate { get => this.Connection.Table<PlanTemplate>(); }
        public TableQuery<PlanTemplateTaskCriteria> PlanTemplateTaskCriteria { get => this.Connection.Table<PlanTemplateTaskCriteria>(); }
        public TableQuery<PlanTemplateEvidence> PlanTemplateEvidence { get => this.Connection.Table<PlanTemplateEvidence>(); }
        public TableQuery<PlanTemplateFormData> PlanTemplateFormData { get => this.Connection.Table<PlanTemplateFormData>(); }
        public TableQuery<PlanTemplateForm> PlanTemplateForm { get => this.Connection.Table<PlanTemplateForm>(); }

        public TableQuery<PlanFeedback> PlanFeedback { get => this.Connection.Table<PlanFeedback>(); }
        public TableQuery<PlanFeedbackEvidence> PlanFeedbackEvidence { get => this.Connection.Table<PlanFeedbackEvidence>(); }

        public TableQuery<PlanTemplateTask> PlanTemplateTask { get => this.Connection.Table<PlanTemplateTask>(); }
        public TableQuery<PlanTemplateTaskElement> PlanTemplateTaskElement { get => this.Connection.Table<PlanTemplateTaskElement>(); }
        public TableQuery<PlanTemplateTaskEvidence> PlanTemplateTaskEvidence { get => this.Connection.Table<PlanTemplateTaskEvidence>(); }
        public TableQuery<PlanTemplateTaskUnit> PlanTemplateTaskUnit { get => this.Connection.Table<PlanTemplateTaskUnit>(); }

        public TableQuery<PlanPlanTask> PlanPlanTask { get => this.Connection.Table<PlanPlanTask>(); }
        /// <summary>
        /// Task is the model type from the imported Meldaro.Models namespaces.
        /// System.Threading.Tasks is not imported here.
        /// </summary>
        public TableQuery<Task> Task { get => this.Connection.Table<Task>(); }


        /// <summary>
        /// The base constructor and the existence check below call GetPath with the same arguments,
        /// so both refer to the same file. The key goes to the base Database unchanged.
        /// </summary>
        public MainDatabase(string key, ServerType type, int userId) : base(MainDatabase.GetPath(type, userId, "maindb.sqlite"), key)
        {
            // Read before the connect call so it tells a first open of this file apart from a
            // later one. That choice decides between a full build and an upgrade.
            var databaseExists = File.Exists(MainDatabase.GetPath(type, userId, "maindb.sqlite"));

            // Any exception from connecting, creating or upgrading is passed on to the caller, so
            // no object is returned.
            try
            {
                // Runs before any schema work, since every step below uses this.Connection.
                this.CreateIfNotExistAndConnect();

                // A new file gets every CreateTables step in order and no AlterTable step, so the
                // column changes made by raw SQL are not run here. Tables are made straight from
                // the model classes instead. The chain stores versions 1 to 5 in turn and logs
                // each one.
                if (!databaseExists)
                {
                    this.CreateTables();
                    this.CreateTables2();
                    this.CreateTables3();
                    this.CreateTables4();
                    this.CreateTables5();
                }
                else
                {
                    // These are separate ifs, not else-ifs, and GetVersion is read again before
                    // each. After one step stores the next number, the following check can match
                    // in the same open. For example, a file at version 2 runs steps 3, 4 and 5 and
                    // ends at 5. A file at 5 runs nothing, and a version outside 1 to 4 skips
                    // every step.
                    if (this.GetVersion() == 1)
                    {
                        // AlterTable runs first because only the CreateTables half stores the new
                        // version. If anything other than a SQLiteException is thrown, the version
                        // is left unchanged and the constructor fails.
                        this.AlterTable2();
                        this.CreateTables2();
                    }
                    if (this.GetVersion() == 2)
                    {
                        this.AlterTable3();
                        this.CreateTables3();
                    }
                    if (this.GetVersion() == 3)
                    {
                        this.AlterTable4();
                        this.CreateTables4();
                    }
                    if (this.GetVersion() == 4)
                    {
                        this.AlterTable5();
                        this.CreateTables5();
                    }
                }
                // No version step creates Terminology, so every database gets it here; an
                // existing table is left as it is.
                this.Connection.CreateTable<Terminology>();
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the version 1 schema with sqlite-net, which makes each table from the mapped
        /// properties of its model class. The braced blocks only group the calls by area. It ends
        /// by storing version 1 and writing two log rows; the second reads "Database created,
        /// Version:1", with two spaces after the comma.
        /// </summary>
        private void CreateTables()
        {
            // log
            {
                this.Connection.CreateTable<Log>();
            }
            // configuration
            {
                this.Connection.CreateTable<Models.Database.Configuration>();
            }
            // user
            {
                this.Connection.CreateTables<User, UserParent, UserRole, UserSession>();
            }
            // user settings
            {
                this.Connection.CreateTables<UserAppSettings, UserCustomForms, UserProperty, UserSettings>();
            }
            // role
            {
                this.Connection.CreateTables<Role, RolePermission, RolePermissionArg, RoleProperty>();
            }
            // organisation
            {
                this.Connection.CreateTables<Organisation, OrganisationSetting, OrganisationTerminology>();
            }
            // classroom
            {
                this.Connection.CreateTables<Classroom, ClassroomMethods, Method, MethodCategory, MethodSettings>();
            }
            // unit
            {
                this.Connection.CreateTables<Standard, UnitStandard, Unit>();
            }
            // rules
            {
                this.Connection.CreateTables<Element, Rule, RuleCategory>();
            }
            // learning aim
            {
                this.Connection.CreateTables<LearningAim, LearningAimUnit, LearningAimRule>();
            }
            // settings
            {
                this.Connection.CreateTables<LearnerStatus, Setting, SettingType, Permission>();
            }
            // assessment
            {
                // sqlite-net's CreateTables overloads take at most five type arguments, so larger
                // groups are split over several calls.
                this.Connection.CreateTables<Assessment, AssessmentCriteria, AssessmentCriteriaAttachment>();
                this.Connection.CreateTables<AssessmentDocumentVersion, AssessmentEvidence, AssessmentFeedback>();
                this.Connection.CreateTables<AssessmentSecondaryMethods, AssessmentTaskEvidence, AssessmentTemplate>();
                this.Connection.CreateTables<AssessmentTemplateCriteria, AssessmentTemplateSecondaryMethods>();

                this.Connection.CreateTables<Feedback, FeedbackEvidence>();
            }
            // evidence
            {
                this.Connection.CreateTable<Evidence>();
            }
            // document version
            {
                this.Connection.CreateTable<DocumentVersion>();
            }
            // written question
            {
                this.Connection.CreateTables<WrittenQuestion, WrittenQuestionAnswer, WrittenQuestionCriteria, WrittenQuestionForm>();
            }

            // A new file is first stamped as version 1. The constructor then runs CreateTables2 to
            // CreateTables5, which raise it to 5.
            int databaseVersion = 1;
            this.SetVersion(databaseVersion);
            this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "Database created" });
            this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = String.Format("{0},  Version:{1}", "Database created", databaseVersion) });
        }

        /// <summary>
        /// Runs only on files at version 1. It adds OffTheJob to Assessment as NOT NULL with
        /// default 0. SQLite needs a non-null default to add a NOT NULL column to a table that may
        /// hold rows, and existing rows then read 0.
        /// </summary>
        private void AlterTable2()
        {

            // Logged before the ALTER, so the Log table shows the step was tried even when a
            // second row then records a failure.
            this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "Running AlterTable 2" });
            try
            {
                // ExecuteScalar is used only to run the statement, and its return value is
                // ignored. If the column already exists, SQLite raises a SQLiteException, which
                // the catch logs so the upgrade can go on.
                this.Connection.ExecuteScalar<String>("ALTER TABLE Assessment ADD COLUMN OffTheJob int default 0 NOT NULL");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 2 - Exception '" + e.Message + "'" });
            }
        }

        /// <summary>
        /// Adds the visit, review, control and custom form tables and stores version 2. On an
        /// upgrade it follows AlterTable2; on a new file it follows CreateTables directly.
        /// </summary>
        private void CreateTables2()
        {

            // visit
            {
                this.Connection.CreateTable<Visit>();
            }
            // review
            {
                this.Connection.CreateTables<Review, ReviewEvidence>();
                // Review is named again here. sqlite-net does not rebuild a table that already
                // exists, so the second mention leaves the Review table from the previous line in
                // place.
                this.Connection.CreateTables<Review, ReviewCompletedAssessment, ReviewCompletedUnit, ReviewUnit>();
                this.Connection.CreateTables<ReviewFeedback, ReviewForm, ReviewFormData>();
            }
            // control
            {
                this.Connection.CreateTables<Control, ControlData, ControlDataEvidence>();
                this.Connection.CreateTables<ControlDataItem, ControlItem, ControlSetting>();
            }
            // custom form
            {
                this.Connection.CreateTables<CustomForm, FormData>();
            }

            int databaseVersion = 2;
            this.IncrementDatabaseVersion(databaseVersion);
        }


        /// <summary>
        /// Each ALTER has its own try block. If one column fails, for example because it already
        /// exists, the failure is logged and the remaining columns are still tried. Control and
        /// CustomForm gain IsAvailableToAllReviewTypes with default 0. Review gains ReviewTypeID,
        /// ReviewTypeDescription and Version, and Assessment gains Version. Columns without a
        /// default read as NULL on rows already present.
        /// </summary>
        private void AlterTable3()
        {
            this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "Running AlterTable 3" });
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Control ADD COLUMN IsAvailableToAllReviewTypes int default 0");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 3 - Exception '" + e.Message + "'" });
            }
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE CustomForm ADD COLUMN IsAvailableToAllReviewTypes int default 0");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 3 - Exception '" + e.Message + "'" });
            }

            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Review ADD COLUMN ReviewTypeID int");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 3 - Exception '" + e.Message + "'" });
            }
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Review ADD COLUMN ReviewTypeDescription varchar");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 3 - Exception '" + e.Message + "'" });
            }

            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Assessment ADD COLUMN Version int");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 3 - Exception '" + e.Message + "'" });
            }
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Review ADD COLUMN Version int");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 3 - Exception '" + e.Message + "'" });
            }

        }


        /// <summary>
        /// Creates ReviewType and the two tables that link custom forms and controls to review
        /// types, then stores version 3.
        /// </summary>
        private void CreateTables3()
        {
            // custom form allowed review type
            {
                this.Connection.CreateTables<ReviewType, CustomFormAllowedReviewType, ControlAllowedReviewType>();
            }

            int databaseVersion = 3;
            this.IncrementDatabaseVersion(databaseVersion);
        }

        /// <summary>
        /// Drops Plan and PlanEvidence before CreateTables4 runs, so that step builds them anew
        /// from the current models. If a table is absent, the DROP raises a SQLiteException that is
        /// only logged. The remaining blocks add a column to Evidence, two to Feedback, and
        /// SyncOnDate to both Review and Assessment.
        /// </summary>
        private void AlterTable4()
        {

            this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "Running AlterTable 4" });
            // drop plan tables
            try
            {
                this.Connection.ExecuteScalar<String>("DROP TABLE Plan");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 4 - Exception '" + e.Message + "'" });
            }
            try
            {
                this.Connection.ExecuteScalar<String>("DROP TABLE PlanEvidence");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 4 - Exception '" + e.Message + "'" });
            }

            // evidence
            try
            {
                // SQLite accepts declared types such as string, bool and DateTime as written. It
                // derives each column's affinity from the type name and does not check stored
                // values against it.
                this.Connection.ExecuteScalar<String>("ALTER TABLE Evidence ADD COLUMN StrMimeCategory string default null");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 4 - Exception '" + e.Message + "'" });
            }

            // feedback
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Feedback ADD COLUMN IsHTML bool default null");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 4 - Exception '" + e.Message + "'" });
            }
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Feedback ADD COLUMN IsDraft bool default null");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 4 - Exception '" + e.Message + "'" });
            }


            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Review ADD COLUMN SyncOnDate DateTime");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 4 - Exception '" + e.Message + "'" });

            }
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Assessment ADD COLUMN SyncOnDate DateTime");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 4 - Exception '" + e.Message + "'" });
            }
        }

        /// <summary>
        /// Creates the plan and plan template tables, Task and Outcome, then stores version 4. On
        /// an upgrade, Plan and PlanEvidence were just dropped by AlterTable4, so they come back
        /// empty with the model's columns.
        /// </summary>
        private void CreateTables4()
        {
            // plan
            {
                this.Connection.CreateTables<Plan, PlanEvidence>();
                this.Connection.CreateTables<PlanFeedback, PlanForm, PlanFormData, Task>();
                this.Connection.CreateTables<PlanTask, PlanTaskCriteria, PlanTaskElements, PlanTaskEvidence, PlanTaskUnits>();
                this.Connection.CreateTables<PlanTemplate, PlanTemplateEvidence, PlanTemplateFormData, PlanTemplateForm>();
                this.Connection.CreateTables<PlanTemplateTask, PlanTemplateTaskElement, PlanTemplateTaskEvidence, PlanTemplateTaskUnit>();
                this.Connection.CreateTables<Outcome, PlanPlanTask, PlanTemplateTaskCriteria>();
            }
            int databaseVersion = 4;
            this.IncrementDatabaseVersion(databaseVersion);
        }

        /// <summary>
        /// Adds Deleted with default false, DeletedBy with default 0, and DeletedOn with no default
        /// to Control. Each ALTER is tried and logged on its own. DeletedOn reads as NULL on rows
        /// that existed before the upgrade.
        /// </summary>
        private void AlterTable5()
        {

            this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "Running AlterTable 5" });
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Control ADD COLUMN Deleted bool default false");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 5 - Exception '" + e.Message + "'" });
            }
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Control ADD COLUMN DeletedBy int default 0");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 5 - Exception '" + e.Message + "'" });
            }
            try
            {
                this.Connection.ExecuteScalar<String>("ALTER TABLE Control ADD COLUMN DeletedOn DateTime");
            }
            catch (SQLiteException e)
            {
                this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = "AlterTable 5 - Exception '" + e.Message + "'" });
            }


        }

        /// <summary>
        /// Version 5 adds no tables. This step only stores and logs version 5, keeping the
        /// AlterTable-then-CreateTables pairing the constructor relies on.
        /// </summary>
        private void CreateTables5()
        {
            int databaseVersion = 5;
            this.IncrementDatabaseVersion(databaseVersion);
        }

        /// <summary>
        /// Stores dbVersion as given rather than adding one to the current value, so each caller
        /// passes the version it brings the file to. For dbVersion 3, the log row reads "Database
        /// updated, Version:3".
        /// </summary>
        private void IncrementDatabaseVersion(int dbVersion)
        {
            //increment version
            this.SetVersion(dbVersion);
            this.Connection.Insert(new Log() { Date = DateTime.UtcNow, LogDescription = String.Format("{0}, Version:{1}", "Database updated", dbVersion) });
        }

        /// <summary>
        /// Builds the path in the user's Documents folder as s, the server type, _u, the user id,
        /// an underscore, then the file name. A defined enum value formats as its member name, so a
        /// member X with userId 42 and maindb.sqlite gives sX_u42_maindb.sqlite. Each server type
        /// and user therefore gets a separate file. The file name, without the folder, is also
        /// written to the console on every call, twice per constructor.
        /// </summary>
        static string GetPath(ServerType serverType, int userId, string databaseName)
        {
            var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), String.Format("s{0}_u{1}_{2}", serverType, userId, databaseName));
            System.Console.WriteLine(String.Format("MainDatabase : GetPath: s{0}_u{1}_{2}", serverType, userId, databaseName));
            return path;

        }
    }
}
