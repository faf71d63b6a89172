/*
 * Manages classroom rows and the ClassroomMethods link rows that tie a classroom to method IDs in
 * the main local database. A bulk import replaces each classroom: it deletes the classroom and its
 * links, inserts it again, then adds one link for each positive method ID.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    public class ClassroomDataService : IClassroomDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IAppStateHolder _appStateHolder;
        private TableQuery<Classroom> Classroom => _connection.DbMain.Classroom;
        private TableQuery<ClassroomMethods> ClassroomMethods => _connection.DbMain.ClassroomMethods;

        public ClassroomDataService(IDatabaseConnectionService databaseConnectionService, IAppStateHolder appStateHolder)
        {
            _connection = databaseConnectionService;
            _appStateHolder = appStateHolder;
        }
        public List<Classroom> GetAllClasses()
        {
            // The organisation comes from the logged-in user, so LoggedInUser must be set before
            // this is called.
            int OrganisationID = _appStateHolder.LoggedInUser.OrganisationID;

            // Includes classrooms whose organisation ID equals the user's,
            // sorted by name.
            return Classroom.Where(c => c.OrganisationID == OrganisationID).OrderBy(o => o.Name).ToList();
        }
        public void Insert(Classroom classroom)
        {
            _connection.DbMain.Insert(classroom);
        }
        public void Update(Classroom classroom)
        {
            _connection.DbMain.Update(classroom);
        }
        public void Insert(Method method)
        {
            _connection.DbMain.Insert(method);
        }

        public void Delete(Classroom classroom)
        {
            // Deleting by ID also removes the classroom's method links, so no link rows are left
            // pointing at a removed classroom.
            Classroom.Delete(c => c.ID == classroom.ID);
            ClassroomMethods.Delete(c => c.ClassroomID == classroom.ID);
        }

        public void InsertClassrooms(List<Classroom> classrooms)
        {
            // A null or empty list does nothing, and null entries inside the list are skipped.
            if (classrooms != null && classrooms.Count > 0)
            {
                foreach (var classroom in classrooms)
                {
                    if (classroom != null)
                    {
                        // Delete before Insert makes the import a replace: a classroom already
                        // stored loses its old method links, and its Methods list then defines the
                        // new ones.
                        Delete(classroom);
                        Insert(classroom);
                        if (classroom.Methods != null)
                        {
                            foreach (var methodID in classroom.Methods)
                            {
                                // Method IDs of zero or below are not linked; for example, Methods
                                // of 3, 0, 5 produce links to 3 and 5 only.
                                if (methodID > 0)
                                {
                                    var classroomMethods = new ClassroomMethods
                                    {
                                        ClassroomID = classroom.ID,
                                        MethodID = methodID
                                    };

                                    _connection.DbMain.Insert(classroomMethods);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
