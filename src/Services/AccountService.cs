/*
 * Finds an account number by user name through p_Account_Get. If one is found, it builds
 * client.Account with that account's characters from CharacterService.
 */
using REDLib.GameObjects.Characters;
using REDLib.Networking;
using REDLib.SQL;

namespace WorldManagerServer.Services
{
    internal static class AccountService
    {
        /// <summary>
        /// Fills client.Account with the account and its avatars; false for an unknown name.
        /// </summary>
        internal static bool LoadAccount(Client client, string userName)
        {
            int accountNo;
            using (var sp = new StoredProcedure("p_Account_Get", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("sUserID", userName);
                using (var reader = sp.RunReader())
                {
                    // No row means an unknown name, and client.Account is then left as it was.
                    if (!reader.Read())
                        return false;
                    accountNo = reader.GetInt32(0);
                }
            }

            // The characters load through a second procedure call after the first reader is
            // closed.
            client.Account = new Account
            {
                AccountNo = accountNo,
                Username = userName,
                Characters = CharacterService.GetCharacters(accountNo)
            };
            return true;
        }
    }
}
