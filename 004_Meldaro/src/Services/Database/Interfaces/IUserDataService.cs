/*
 * Declares the user store contract: name parts and profile image by user ID, user lookup and
 * saving, related user links, sync date updates, assigned form IDs, and learners related to an ID,
 * optionally filtered by search text.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IUserDataService
    {
        string GetFirstName(int userId);

        string GetLastName(int userId);

        string GetFullName(int userId);

        byte[] GetProfileImage(int authorID);

        User GetUserById(int id);

        void InsertUpdateUser(User user);

        void InsertUpdateRelatedUser(UserParent userParent);

        void UpdateUsersSyncDate(int id);

        List<int> GetAssignedFormsForUser(User user);

        List<User> GetLearnersByRelated(int id);

        List<User> GetLearnersByRelatedUsingSearch(int id, string search);
    }
}
