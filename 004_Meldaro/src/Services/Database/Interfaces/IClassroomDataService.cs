/*
 * Declares local storage for classrooms: list all, insert or delete one, or insert a batch; one
 * Insert overload takes a Method instead.
 */
using Meldaro.Models.Database;
using System.Collections.Generic;

namespace Meldaro.Services.Database.Interfaces
{
    public interface IClassroomDataService
    {
        List<Classroom> GetAllClasses();
        void Insert(Classroom classroom);
        void Insert(Method method);
        void Delete(Classroom classroom);
        void InsertClassrooms(List<Classroom> classrooms);
    }
}
