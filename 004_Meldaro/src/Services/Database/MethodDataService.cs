/*
 * Reads and writes method rows and their per-method settings in the main SQLite database, which is
 * reached through the injected connection service. Reads return single methods by ID, lists by
 * organisation, and lists filtered per user by fixed setting IDs. They also split methods into
 * secondary and support groups by the boolean value each method stores for the setting named
 * "SupportMethod", whose ID is looked up through the setting service. Writes insert or update a
 * method and then its settings, so a method's row is written before its settings rows.
 */
using System.Collections.Generic;
using System.Linq;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Enums;
using MethodCategory = Meldaro.Enums.MethodCategory;

namespace Meldaro.Services.Database
{
    /// <summary>
    /// Each query runs on the connection's main database when called; the class keeps no cached
    /// results between calls.
    /// </summary>
    public class MethodDataService : IMethodDataService
    {
        #region IMethodDataService implmentation

        /// <summary>
        /// Source of the main database, read on every query.
        /// </summary>
        private readonly IDatabaseConnectionService _connection;
        /// <summary>
        /// Used only to resolve the "SupportMethod" setting to its ID.
        /// </summary>
        private readonly ISettingDataService _settingDataService;
        /// <summary>
        /// Returns the table query from the connection on each access rather than holding one.
        /// </summary>
        private SQLite.TableQuery<Method> Method => _connection.DbMain.Method;
        private SQLite.TableQuery<MethodSettings> MethodSettings => _connection.DbMain.MethodSettings;
		/// <summary>
		/// Stores both services as given; nothing is queried until a method is called.
		/// </summary>
		public MethodDataService(IDatabaseConnectionService databaseConnectionService, ISettingDataService settingDataService)
        {
			_connection = databaseConnectionService;
            _settingDataService = settingDataService;
        }

        /// <Summary>Gets a primary method by primary ID, not mobile ID</Summary>
        public Method GetPrimaryMethodByID(int id)
        {
            // Matches on ID only and returns null when no row has that ID.
            return _connection.DbMain.Method.FirstOrDefault(m => m.ID == id);
        }

    public List<Method> GetPrimaryMethods()
    {
      // Keeps rows with an ID of 1 or more and orders them by MobileID, not by ID.
      return Method.Where(m => m.ID >= 1).OrderBy(o => o.MobileID).ToList();
    }



    public List<Method> GetPrimaryMethodsForAssessmentTask(int organisationId)
    {
        // Filters on the organisation alone and orders by ID.
        return Method.Where(m => m.OrganisationID == organisationId).OrderBy(o => o.ID).ToList();
    }


    public List<Method> GetPrimaryMethodsForUser(User user)
    {
      // Starting set: every method outside the WrittenQuestions category, copied with only ID,
      // Name, OrganisationID and Ref filled in.
      var methods = _connection.DbMain
           .GetConnection()
           .Table<Method>().Where(method => method.MethodCategory != MethodCategory.WrittenQuestions)
           .Select(method =>
             new Method
             {
               ID = method.ID,
               Name = method.Name,
               OrganisationID = method.OrganisationID,
               Ref = method.Ref
             });
      // Methods whose stored value for setting ID 53 parses as true; the two joins attach the
      // setting row so its name and default can be copied into the result.
      var excludeSupportMethods = _connection.DbMain

            .GetConnection()
            .Table<Method>()
            .Join(_connection.DbMain
                  .GetConnection()
                  .Table<MethodSettings>(),
              method => method.ID,
              methodSettings => methodSettings.MethodID,
              (method, methodSettings) => new { method = method, methodSettings = methodSettings })
            .Join(_connection.DbMain
                  .GetConnection()
                  .Table<Setting>(),
              a => a.methodSettings.SettingID,
              setting => setting.ID,
              (a, setting) => new { a, setting })
            .Where(a => a.a.methodSettings.SettingID == 53 &&                         
                         bool.Parse(a.a.methodSettings.Value))
            .Select(a => new Method
            {
              ID = a.a.method.ID,
              Name = a.a.method.Name,
              OrganisationID = a.a.method.OrganisationID,
              Ref = a.a.method.Ref,
              SettingID = a.setting.ID,
              SettingName = a.setting.Name,
              SettingDefaultValue = a.setting.DefaultValue,
              MethodSettingValue = bool.Parse(a.a.methodSettings.Value),
            });

      // Deferred: nothing is read until ToList below. For example, methods 1, 2 and 3 with method
      // 2 holding "true" for setting 53 leave 1 and 3.
      var filteredMethods = methods.Where((Method f) => !excludeSupportMethods.Any(f1 => f1.ID == f.ID));

      // Only learners get the second exclusion; any other role returns the list filtered above.
      if (user.Role == RoleType.Learner)
      {


        // Methods whose stored value for setting ID 51 parses as false.
        var excludeLearnerCantStartMethods = _connection.DbMain

            .GetConnection()
            .Table<Method>()
            .Join(_connection.DbMain
                  .GetConnection()
                  .Table<MethodSettings>(),
              method => method.ID,
              methodSettings => methodSettings.MethodID,
              (method, methodSettings) => new { method = method, methodSettings = methodSettings })
            .Join(_connection.DbMain
                  .GetConnection()
                  .Table<Setting>(),
              a => a.methodSettings.SettingID,
              setting => setting.ID,
              (a, setting) => new { a, setting })
            .Where(a => a.a.methodSettings.SettingID == 51 &&
                         !bool.Parse(a.a.methodSettings.Value))
            .Select(a => new Method
            {
              ID = a.a.method.ID,
              Name = a.a.method.Name,
              OrganisationID = a.a.method.OrganisationID,
              Ref = a.a.method.Ref,
              SettingID = a.setting.ID,
              SettingName = a.setting.Name,
              SettingDefaultValue = a.setting.DefaultValue,
              MethodSettingValue = bool.Parse(a.a.methodSettings.Value),
            });

        // Continuing the example, a learner whose method 3 holds "false" for setting 51 gets only
        // method 1.
        filteredMethods = filteredMethods.Where((Method f) => !excludeLearnerCantStartMethods.Any(f1 => f1.ID == f.ID));


         
      }

      // Materialises the chained filters, so both exclusion queries are evaluated here.
      return filteredMethods.ToList();
    }
    

    /// <summary>Internal only. Gets a primary method by primary ID, not mobile ID</summary>
    private Method GetMethodByMethodID(int methodID)
        {
            // Picks the row whose ID equals methodID; null when no such row exists.
            var result = from m in _connection.DbMain.Method
                                where m.ID == methodID
                                select m;
            return result.FirstOrDefault();
        }        


        /// <summary>
        /// Looks each ID up in input order, so an ID with no row adds a null entry and a repeated
        /// ID adds the method again.
        /// </summary>
        public List<Method> GetMethodsFromInts(List<int> methodsIds)
        {
            var result = new List<Method>();

            foreach (var id in methodsIds)
            {
                result.Add(GetPrimaryMethodByID(id));
            }

            return result;
        }

        /// <summary>
        /// Walks the assessment's linked method IDs in MethodID order, loads each method with its
        /// settings ordered by SettingID, and keeps it when its "SupportMethod" value parses as
        /// false.
        /// </summary>
        public List<Method> GetSecondaryMethodsByAssessmentMobileId(int assessmentMobileId)
        {
            List<Method> methodList = new List<Method>();

            List<AssessmentSecondaryMethods> incomingList = _connection.DbMain.AssessmentSecondaryMethods.Where(m => m.AssessmentMobileID == assessmentMobileId).OrderBy(o => o.MethodID).ToList();

            if (incomingList != null)
            {
                foreach (var values in incomingList)
                {
                    // A method ID with no stored row is skipped.
                    var method = GetMethodByMethodID(values.MethodID);
                    if (method == null) continue;
                    // Attaches the settings to the returned method object so callers receive them
                    // with it.
                    method.MethodSettings =  _connection.DbMain.MethodSettings.Where(m => m.MethodID == method.ID).OrderBy(o => o.SettingID).ToList();

                    Setting supportSetting = _settingDataService.GetSetting("SupportMethod");
                    foreach (MethodSettings methodSetting in method.MethodSettings)
                    {
                        bool result;
                        // A value that does not parse as a boolean is ignored, so such a method is
                        // not added.
                        if (bool.TryParse(methodSetting.Value, out result))
                        {
                            // The method is added once for each matching settings row.
                            if ((methodSetting.SettingID == supportSetting.ID) && (result == false))
                            {
                                methodList.Add(method);
                            }
                        }
                    }
                }
            }
            return methodList;
        }
        /// <summary>
        /// Same walk as GetSecondaryMethodsByAssessmentMobileId, but keeps methods whose
        /// "SupportMethod" value parses as true.
        /// </summary>
        public List<Method> GetSupportMethodsByAssessmentMobileId(int assessmentMobileId)
        {
            List<Method> methodList = new List<Method>();

            List<AssessmentSecondaryMethods> incomingList = _connection.DbMain.AssessmentSecondaryMethods.Where(m => m.AssessmentMobileID == assessmentMobileId).OrderBy(o => o.MethodID).ToList();

            if (incomingList != null)
            {
                foreach (var values in incomingList)
                {
                    var method = GetMethodByMethodID(values.MethodID);
                    if (method == null) continue;
                    method.MethodSettings = _connection.DbMain.MethodSettings.Where(m => m.MethodID == method.ID).OrderBy(o => o.SettingID).ToList();

                    Setting supportSetting = _settingDataService.GetSetting("SupportMethod");
                    foreach (MethodSettings methodSetting in method.MethodSettings)
                    {
                        bool result;
                        if (bool.TryParse(methodSetting.Value, out result))
                        {
                            if ((methodSetting.SettingID == supportSetting.ID) && (result == true))
                            {
                                methodList.Add(method);
                            }
                        }
                    }
                }
            }
            return methodList;
        }



        /// <summary>
        /// Covers all methods, not one assessment: joins each method to its settings and keeps
        /// those whose "SupportMethod" value is false, copying only ID, Name, OrganisationID and
        /// Ref.
        /// </summary>
        public List<Method> GetSecondaryMethods()
        {
      Setting supportSetting = _settingDataService.GetSetting("SupportMethod");
      var connection = _connection.DbMain.GetConnection()    ;

      return (from method in connection.Table<Method>()
              join mSetting in connection.Table<MethodSettings>() on method.ID equals mSetting.MethodID
              join setting in connection.Table<Setting>() on mSetting.SettingID equals setting.ID
              where mSetting.SettingID == supportSetting.ID && bool.Parse(mSetting.Value) == false        
              select new Method { ID = method.ID, Name = method.Name, OrganisationID = method.OrganisationID, Ref = method.Ref}).ToList();
     
    }

        /// <summary>
        /// Counterpart of GetSecondaryMethods that keeps methods whose "SupportMethod" value is
        /// true.
        /// </summary>
        public List<Method> GetSupportMethods()
        {
            Setting supportSetting = _settingDataService.GetSetting("SupportMethod");
            var connection = _connection.DbMain.GetConnection();

            return (from method in connection.Table<Method>()
                join mSetting in connection.Table<MethodSettings>() on method.ID equals mSetting.MethodID
                join setting in connection.Table<Setting>() on mSetting.SettingID equals setting.ID
                where mSetting.SettingID == supportSetting.ID && bool.Parse(mSetting.Value)
                select new Method { ID = method.ID, Name = method.Name, OrganisationID = method.OrganisationID, Ref = method.Ref})
              .ToList();
        }

    /// <summary>
    /// Writes the method row only; its MethodSettings list is not stored by this call.
    /// </summary>
    public void Insert(Method method)
    {
      _connection.DbMain.Insert(method);
    }

    public void Update(Method method)
    {
      _connection.DbMain.Update(method);
    }

    /// <summary>
    /// Returns false without querying when the method is null or its ID is 0 or negative; otherwise
    /// it reports whether a row with that ID is stored.
    /// </summary>
    public bool CheckMethodExists(Method method)
    {
      if ((method != null) && (method.ID > 0))
      {
        Method existingMethod = _connection.DbMain.Method.FirstOrDefault(e => e.ID == method.ID);
        return (existingMethod != null && existingMethod.ID > 0);
      }

      return false;
    }

    /// <summary>
    /// Inserts every method in one call with no existence check and without their settings.
    /// </summary>
    public void InsertMethod(List<Method> methods)
    {
        _connection.DbMain.InsertAll(methods);
    }        

    /// <summary>
    /// Upserts each method by ID, then upserts that method's settings. A null or empty list does
    /// nothing.
    /// </summary>
    public void InsertUpdateMethods(List<Method> methods)
    {
      if ((methods != null) && (methods.Count > 0))
      {
        foreach (var m in methods)
        {

          if (CheckMethodExists(m))
          {
            _connection.DbMain.Update(m);
            // The argument is a List of MethodSettings, so this calls the private settings
            // overload, not this method again.
            InsertUpdateMethods(m.MethodSettings);
          }
          else
          {
            _connection.DbMain.Insert(m);
            InsertUpdateMethods(m.MethodSettings);
          }
        }
      }
    }

    /// <summary>
    /// Removes method rows for the organisation; rows in the MethodSettings table are not touched
    /// by this call.
    /// </summary>
    public void DeleteMethodsForOrganisation(int organisationId)
    {
      Method.Delete(m => m.OrganisationID == organisationId);
    }

    /// <summary>
    /// A settings row is keyed by the pair of MethodID and SettingID; both must be positive before
    /// the table is queried.
    /// </summary>
    private bool CheckMethodSettingExists(MethodSettings methodSettings)
    {
      if ((methodSettings != null) && (methodSettings.MethodID > 0) && (methodSettings.SettingID > 0))
      {
        // For example, MethodID 4 and SettingID 51 match only a stored row holding both values.
        MethodSettings existingMethodSettings = MethodSettings.FirstOrDefault(e => e.MethodID == methodSettings.MethodID && e.SettingID == methodSettings.SettingID);
        return (existingMethodSettings != null && existingMethodSettings.MethodID > 0);
      }

      return false;
    }


        /// <summary>
        /// Updates each settings row whose MethodID and SettingID pair already exists and inserts
        /// the rest.
        /// </summary>
        private void InsertUpdateMethods(List<MethodSettings> methodSettings)
    {
      foreach (var m in methodSettings)
      {
        if (CheckMethodSettingExists(m))
        {
          _connection.DbMain.Update(m);
        }
        else
        {
          _connection.DbMain.Insert(m);
        }
      }
    }

        /// <summary>
        /// Returns the stored boolean for one setting of one method, or false when methodId is 0 or
        /// less or no matching row exists.
        /// </summary>
        public bool GetPrimaryMethodSettings(int methodId, MethodSetting settingId)
        {
            if (methodId > 0)
        {
          Setting supportSetting = _settingDataService.GetSetting("SupportMethod");

          var connection = _connection.DbMain.GetConnection();
          // The enum value is cast to int and compared with the setting ID. For example, method 7
          // with a stored "true" for that setting yields true.
          var methodExists = (from method in connection.Table<Method>()
                          join mSetting in connection.Table<MethodSettings>()
                          on method.ID equals mSetting.MethodID
                          join setting in connection.Table<Setting>()
                          on mSetting.SettingID equals setting.ID
                          where method.ID == methodId && setting.ID == (int)settingId
                          select new Method
                          {
                            ID = method.ID,
                            Name = method.Name,
                            OrganisationID = method.OrganisationID,
                            Ref = method.Ref,
                            SettingID = setting.ID,
                            SettingName = setting.Name,
                            SettingDefaultValue = setting.DefaultValue,
                            MethodSettingValue = bool.Parse(mSetting.Value)
                          }).FirstOrDefault();

                // Null here means the method has no row for that setting, so the default false is
                // returned.
                if (methodExists != null)
                {
                    return methodExists.MethodSettingValue;
                }
            }
            return false;
        }
    }
    #endregion
}
