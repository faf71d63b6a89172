/*
 * Creates, saves and reads Task rows, matching an existing row by MobileID when it is positive and
 * otherwise by server ID. InsertUpdateTask is the shared upsert: CreateTask calls it
 * unconditionally, while SaveTask calls it only for tasks that already carry a MobileID and
 * otherwise returns the task unchanged.
 */
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    public class TaskDataService : ITaskDataService
    {
        private readonly IDatabaseConnectionService _connection;

        TableQuery<Models.Database.Task> Task => _connection.DbMain.Task;

        public TaskDataService(IDatabaseConnectionService databaseConnectionService)
        {
            _connection = databaseConnectionService;
        }

        public Models.Database.Task CreateTask(Models.Database.Task task)
        {
            return InsertUpdateTask(task);
        }

        public Models.Database.Task SaveTask(Models.Database.Task task)
        {
            if (task.MobileID > 0)
            {
                return InsertUpdateTask(task);
            }

            return task;
        }
         
        /// <summary>
        /// With no MobileID, a match on server ID copies the stored MobileID onto the task so
        /// Update targets that row. Example: a task with ID 5 and MobileID 0, and a stored row with
        /// ID 5 and MobileID 9, gives MobileID 9 and true.
        /// </summary>
        private bool CheckTaskExists(Models.Database.Task task)
        {
            if (task.MobileID > 0) {

                var existingTask = Task.FirstOrDefault(e => e.MobileID == task.MobileID);

                return existingTask != null && existingTask.MobileID > 0;
            }
            else {
                var existingTask = Task.FirstOrDefault(e => e.ID == task.ID);

                if (existingTask != null && existingTask.ID > 0) {
                    task.MobileID = existingTask.MobileID;
                    return true;
                } else
                    return false;
            }            
        }

        public Models.Database.Task InsertUpdateTask(Models.Database.Task task)
        {
            if (CheckTaskExists(task))
            {
                _connection.DbMain.Update(task);
            }
            else
            {
                _connection.DbMain.Insert(task);
            }
            // The same object is returned, carrying any MobileID filled in by the check.
            return task;
        }

        public void InsertUpdateTasks(List<Models.Database.Task> tasks)
        {
            if (tasks != null)
            {
                foreach (var st in tasks)
                {
                    InsertUpdateTask(st);
                }
            }
        }

        public Models.Database.Task GetTaskByMobileID(int mobileId)
        {
            return Task.FirstOrDefault(e => e.MobileID == mobileId);
        }

        public List<Models.Database.Task> GetAllTasks()
        {
            // Rows with MobileID 0 or below are left out; the rest are ordered by LearnerID.
            var tasks = Task.Where(e => e.MobileID > 0).OrderBy(o => o.LearnerID).ToList();

            return tasks;
        }
    }
}
