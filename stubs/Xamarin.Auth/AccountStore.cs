// Stand-in for Xamarin.Auth (Xamarin.Auth.AccountStore): the device's account store. Accounts are kept
// per service id across runs, in one JSON file in the app's data folder
// (Environment.SpecialFolder.ApplicationData), read on each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Xamarin.Auth
{
    public class AccountStore
    {
        private static readonly object sync = new object();

        private AccountStore()
        {
        }

        public static AccountStore Create()
        {
            return new AccountStore();
        }

        /// <summary>
        /// The accounts saved for serviceId; each call reads them anew, so changes to the returned
        /// objects are kept only when they are saved.
        /// </summary>
        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (sync)
            {
                return Load().TryGetValue(serviceId, out var accounts) ? accounts : new List<Account>();
            }
        }

        /// <summary>
        /// Saves account for serviceId, in place of an account of the same user name.
        /// </summary>
        public void Save(Account account, string serviceId)
        {
            lock (sync)
            {
                var store = Load();
                if (!store.TryGetValue(serviceId, out var accounts))
                {
                    accounts = store[serviceId] = new List<Account>();
                }
                accounts.RemoveAll(a => a.Username == account.Username);
                accounts.Add(new Account(account.Username, account.Properties));
                Write(store);
            }
        }

        /// <summary>
        /// Removes the account of account's user name from serviceId.
        /// </summary>
        public void Delete(Account account, string serviceId)
        {
            lock (sync)
            {
                var store = Load();
                if (store.TryGetValue(serviceId, out var accounts) && accounts.RemoveAll(a => a.Username == account.Username) > 0)
                {
                    if (accounts.Count == 0)
                    {
                        store.Remove(serviceId);
                    }
                    Write(store);
                }
            }
        }

        private static string StorePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Accounts", "accounts.json"); }
        }

        private static Dictionary<string, List<Account>> Load()
        {
            var path = StorePath;
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(path))
                : new Dictionary<string, List<Account>>();
        }

        private static void Write(Dictionary<string, List<Account>> store)
        {
            var path = StorePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(store));
        }
    }
}
