/*
 * Registers every interface-to-class mapping the app's Ninject kernel uses, so that asking the
 * container for a service interface yields the matching concrete class. The kernel runs Load when
 * the module is loaded. Load adds a handful of bindings itself, then calls four helpers that group
 * the API clients, the local data services, the utility services and the shared app-state model.
 * Every binding uses singleton scope, so each class is built once, on first request, and that one
 * object is then given to all later requests and constructor injections. Nothing is instantiated
 * here; objects are created only when the kernel resolves them.
 */
using Ninject.Modules;
using JalraTo.Droid.Services;
using JalraTo.Droid.Class;
using Meldaro.Services.Database;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Services;
using JalraTo.Services.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Services.Api;
using Meldaro.Api.Client;
using Meldaro.Api.Client.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Api.Proxy;
using Meldaro.Services.Util;
using Meldaro.Api.Services;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using JalraTo.Droid.Providers;

namespace JalraTo.Droid
{
    /// <summary>
    /// Each interface should be bound only once in this module, because a second unconditional
    /// binding for the same interface makes the kernel report an ambiguous match when that
    /// interface is requested.
    /// </summary>
    public class DeviceBindings : NinjectModule
    {
        /// <summary>
        /// The order of the Bind calls does not decide construction order. The kernel builds each
        /// singleton lazily and resolves its constructor arguments from these same bindings at
        /// request time, so a class may depend on a service bound later in the list.
        /// </summary>
        public override void Load()
        {
            // Singleton scope means the whole app shares one analytics object; for example, two
            // classes that each request IFirebaseAnalyticService receive the same instance.
            Bind<IFirebaseAnalyticService>().To<FirebaseAnalyticService>().InSingletonScope();
            Bind<IAppVersionAndBuild>().To<AppVersionAndBuild>().InSingletonScope();
            Bind<IAppTrackingTransparencyService>().To<AppTrackingTransparencyService>().InSingletonScope();
            Bind<IDeviceState>().To<DeviceState>().InSingletonScope();
            // As a singleton, the secure storage object lives as long as the kernel, so any state
            // it keeps is seen by every consumer.
            Bind<IDeviceSecureStorage>().To<DeviceSecureStorage>().InSingletonScope();
            Bind<IProxyInfoProvider>().To<ProxyInfoProvider>().InSingletonScope();
            Bind<IAudioRecorderService>().To<AudioRecorderService>().InSingletonScope();
            // The four helpers only add bindings, so calling them in a different order leaves the
            // kernel with the same contents.
            BindApiServices();
            BindDataServices();
            BindUtils();
            // BindModels runs last but only registers a mapping, so services bound earlier can
            // still take IAppStateHolder as a constructor argument.
            BindModels();
        }

        /// <summary>
        /// Binding the app-state holder as a singleton lets separate services see one shared state
        /// object; with a transient scope each consumer would get its own separate instance.
        /// </summary>
        private void BindModels()
        {
            Bind<IAppStateHolder>().To<AppStateHolder>().InSingletonScope();
        }

        /// <summary>
        /// API client services, each bound as one shared instance. The HTTP wrapper is bound here
        /// as well, so any of these clients that take IHttpClientWrapper in their constructor reuse
        /// a single wrapper.
        /// </summary>
        private void BindApiServices()
        {
            Bind<IHttpClientWrapper>().To<HttpClientWrapper>().InSingletonScope();
            Bind<ILoginApiService>().To<LoginApiService>().InSingletonScope();
            Bind<IApiService>().To<ApiService>().InSingletonScope();
            Bind<IUploadSchedulerApiService>().To<UploadSchedulerApiService>().InSingletonScope();
            Bind<IOrganisationApiService>().To<OrganisationApiService>().InSingletonScope();
            Bind<IClassroomApiService>().To<ClassroomApiService>().InSingletonScope();
            Bind<IMethodApiService>().To<MethodApiService>().InSingletonScope();
            Bind<ILearnerStatusApiService>().To<LearnerStatusApiService>().InSingletonScope();
            Bind<IUserApiService>().To<UserApiService>().InSingletonScope();
            Bind<ITermApiService>().To<TermApiService>().InSingletonScope();
            Bind<IOutcomeApiService>().To<OutcomeApiService>().InSingletonScope();
            Bind<ISettingApiService>().To<SettingApiService>().InSingletonScope();
            Bind<ISupportApiService>().To<SupportApiService>().InSingletonScope();
            Bind<IEvidenceApiService>().To<EvidenceApiService>().InSingletonScope();
            Bind<IAssessmentTemplateApiService>().To<AssessmentTemplateApiService>().InSingletonScope();
            Bind<IStandardApiService>().To<StandardApiService>().InSingletonScope();
            Bind<IVisitApiService>().To<VisitApiService>().InSingletonScope();
            Bind<ILearningAimApiService>().To<LearningAimApiService>().InSingletonScope();
            Bind<IAssessmentApiService>().To<AssessmentApiService>().InSingletonScope();
            Bind<IWrittenQuestionFormApiService>().To<WrittenQuestionFormApiService>().InSingletonScope();
            Bind<IReviewApiService>().To<ReviewApiService>().InSingletonScope();
            Bind<ICustomFormApiService>().To<CustomFormApiService>().InSingletonScope();
            Bind<IPlanApiService>().To<PlanApiService>().InSingletonScope();
            Bind<IPlanTaskApiService>().To<PlanTaskApiService>().InSingletonScope();
            Bind<IPlanTemplateTaskApiService>().To<PlanTemplateTaskApiService>().InSingletonScope();
            Bind<IPlanTemplateApiService>().To<PlanTemplateApiService>().InSingletonScope();
            Bind<ITaskApiService>().To<TaskApiService>().InSingletonScope();
        }

        /// <summary>
        /// Local data services. Because the database connection service is a singleton, every data
        /// service that depends on IDatabaseConnectionService receives the same connection service
        /// object.
        /// </summary>
        private void BindDataServices() {
            Bind<IEvidenceDataService>().To<EvidenceDataService>().InSingletonScope();
            Bind<IDatabaseConnectionService>().To<DatabaseConnectionService>().InSingletonScope();
            Bind<ILoginDataService>().To<LoginDataService>().InSingletonScope();
            Bind<IUserDataService>().To<UserDataService>().InSingletonScope();
            Bind<IConfigurationDataService>().To<ConfigurationDataService>().InSingletonScope();
            Bind<IFileDataService>().To<FileDataService>().InSingletonScope();
            Bind<IThumbnailDataService>().To<ThumbnailDataService>().InSingletonScope();
            Bind<IOrganisationDataService>().To<OrganisationDataService>().InSingletonScope();
            Bind<IClassroomDataService>().To<ClassroomDataService>().InSingletonScope();
            Bind<IMethodDataService>().To<MethodDataService>().InSingletonScope();
            Bind<ILearnerStatusDataService>().To<LearnerStatusDataService>().InSingletonScope();
            Bind<ILogDataService>().To<LogDataService>().InSingletonScope();
            Bind<IAssessmentTemplateDataService>().To<AssessmentTemplateDataService>().InSingletonScope();
            Bind<IStandardDataService>().To<StandardDataService>().InSingletonScope();
            Bind<IUnitDataService>().To<UnitDataService>().InSingletonScope();
            Bind<IElementDataService>().To<ElementDataService>().InSingletonScope();
            Bind<IRuleDataService>().To<RuleDataService>().InSingletonScope();
            Bind<ITermDataService>().To<TermDataService>().InSingletonScope();
            Bind<ISettingDataService>().To<SettingDataService>().InSingletonScope();
            Bind<IAssessmentDataService>().To<AssessmentDataService>().InSingletonScope();
            Bind<IFeedbackDataService>().To<FeedbackDataService>().InSingletonScope();
            Bind<ILearningAimDataService>().To<LearningAimDataService>().InSingletonScope();
            Bind<IDocumentVersionDataService>().To<DocumentVersionDataService>().InSingletonScope();
            Bind<IErrorDataService>().To<ErrorDataService>().InSingletonScope();
            Bind<IWrittenQuestionFormDataService>().To<WrittenQuestionFormDataService>().InSingletonScope();
            Bind<IReviewDataService>().To<ReviewDataService>().InSingletonScope();
            Bind<IReviewUnitDataService>().To<ReviewUnitDataService>().InSingletonScope();
            Bind<ICustomFormDataService>().To<CustomFormDataService>().InSingletonScope();
            // ICustomFormDataService and ICustomFormDataDataService are distinct interfaces with
            // separate classes, not a repeated binding.
            Bind<ICustomFormDataDataService>().To<CustomFormDataDataService>().InSingletonScope();
            Bind<IVisitDataService>().To<VisitDataService>().InSingletonScope();
            Bind<IPlanDataService>().To<PlanDataService>().InSingletonScope();
            Bind<IPlanTaskDataService>().To<PlanTaskDataService>().InSingletonScope();
            Bind<IPlanTaskUnitDataService>().To<PlanTaskUnitDataService>().InSingletonScope();
            Bind<IPlanTemplateDataService>().To<PlanTemplateDataService>().InSingletonScope();
            Bind<IPlanTemplateTaskDataService>().To<PlanTemplateTaskDataService>().InSingletonScope();
            Bind<ITaskDataService>().To<TaskDataService>().InSingletonScope();
            Bind<IOutcomeDataService>().To<OutcomeDataService>().InSingletonScope();
            Bind<IConfigDataService>().To<ConfigDataService>().InSingletonScope();
        }

        /// <summary>
        /// Utility services, each again one instance for the lifetime of the kernel.
        /// </summary>
        private void BindUtils() {
            Bind<IUtilityService>().To<UtilityService>().InSingletonScope();
            Bind<IErrorUtilService>().To<ErrorUtilService>().InSingletonScope();
            Bind<IRoleNameUtilService>().To<RoleNameUtilService>().InSingletonScope();
            // IUtilityService and IUtilService are two separate interfaces bound to two separate
            // classes; requesting one never yields the other.
            Bind<IUtilService>().To<UtilService>().InSingletonScope();
            Bind<IFileUtilService>().To<FileUtilService>().InSingletonScope();
            Bind<IThumbnailUtilService>().To<ThumbnailUtilService>().InSingletonScope();
            Bind<IOrganisationUtilService>().To<OrganisationUtilService>().InSingletonScope();
            Bind<IUserUtilService>().To<UserUtilService>().InSingletonScope();
            Bind<IMethodUtilService>().To<MethodUtilService>().InSingletonScope();
            Bind<IClassroomUtilService>().To<ClassroomUtilService>().InSingletonScope();
            // Navigation is bound among the utilities as a singleton, so all callers drive the
            // same navigation service instance.
            Bind<INavigationService>().To<NavigationService>().InSingletonScope();
            Bind<IAssessmentTemplateUtilService>().To<AssessmentTemplateUtilService>().InSingletonScope();
            Bind<IStandardUtilService>().To<StandardUtilService>().InSingletonScope();
            Bind<IMimeHelperUtilService>().To<MimeHelperUtilService>().InSingletonScope();
            Bind<ITermUtilService>().To<TermUtilService>().InSingletonScope();
            Bind<ISettingUtilService>().To<SettingUtilService>().InSingletonScope();
            Bind<IVisitUtilService>().To<VisitUtilService>().InSingletonScope();
            Bind<ILearningAimUtilService>().To<LearningAimUtilService>().InSingletonScope();
            Bind<IAssessmentUtilService>().To<AssessmentUtilService>().InSingletonScope();
            Bind<IEvidenceUtilService>().To<EvidenceUtilService>().InSingletonScope();
            Bind<IWrittenQuestionFormUtilService>().To<WrittenQuestionFormUtilService>().InSingletonScope();
            Bind<IReviewUtilService>().To<ReviewUtilService>().InSingletonScope();
            Bind<IReviewUnitUtilService>().To<ReviewUnitUtilService>().InSingletonScope();
            Bind<ICustomFormDataUtilService>().To<CustomFormDataUtilService>().InSingletonScope();
            Bind<ILearnerStatusUtilService>().To<LearnerStatusUtilService>().InSingletonScope();
            Bind<IPlanUtilService>().To<PlanUtilService>().InSingletonScope();
            Bind<IPlanTaskUtilService>().To<PlanTaskUtilService>().InSingletonScope();
            Bind<IPlanTemplateUtilService>().To<PlanTemplateUtilService>().InSingletonScope();
            Bind<IPlanTemplateTaskUtilService>().To<PlanTemplateTaskUtilService>().InSingletonScope();
            Bind<IPermissionsUtilService>().To<PermissionsUtilService>().InSingletonScope();
            Bind<ITaskUtilService>().To<TaskUtilService>().InSingletonScope();
            // This is the last binding. A new service needs its own Bind line in one of these
            // groups before the kernel can supply it, because requesting an interface that has no
            // binding makes the kernel throw an activation error.
            Bind<IOutcomeUtilService>().To<OutcomeUtilService>().InSingletonScope();
        }

    }
}
