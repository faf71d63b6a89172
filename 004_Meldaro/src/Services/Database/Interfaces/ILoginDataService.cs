/*
 * Declares the login store contract for LoginUser, Keychain and KeychainUser records and the main
 * User, plus offline credential checks. Keychain lookups by GUID or email and both offline checks
 * take a ServerType, so each is scoped to one server type.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System;

    using Meldaro.Configuration.Enums;
    using Meldaro.Models.Database;

    public interface ILoginDataService
    {
        void InsertUpdateLoginUser(LoginUser user);

        void InsertUpdateKeychain(Keychain keychain);

        void InsertUpdateKeychainUser(KeychainUser keychainUser);

        void UpdateKeychainUserLastLoggedIn(KeychainUser keychainUser);

        Keychain GetKeychain(int id);

        Keychain GetKeychainByKeychainId(Guid keychainId, ServerType serverId);

        Keychain FetchKeychain(string email, ServerType serverId);

        void InsertUpdateMainUser(User user);

        LoginUser CheckOfflineUser(string username, string password, ServerType serverId);

        Keychain CheckOfflineKeychain(string email, string password, ServerType serverId);
    }
}
