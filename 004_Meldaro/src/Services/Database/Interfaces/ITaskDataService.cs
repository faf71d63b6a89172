/*
 * Declares creating, saving and reading Task records: three single-record calls that each return a
 * Task, and a batch save.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface ITaskDataService
    {
        Task CreateTask(Task task);

        Task SaveTask(Task task);

        Task InsertUpdateTask(Task task);

        void InsertUpdateTasks(List<Task> tasks);

        Task GetTaskByMobileID(int mobileId);

        List<Task> GetAllTasks();
    }
}
