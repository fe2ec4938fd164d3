/*
 * Keeps four static lookup tables of user data that are filled from a GeminiService and then read
 * through synchronous getters. PrepareCachesAsync must run before any lookup; each getter returns
 * -1 or null for a key it has not loaded. Since Add throws on a key that is already present, a
 * repeated prepare call fails on the first existing key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvraFen.Gemini
{
    public static class GeminiCache
    {
        private static readonly IDictionary<string, int> CachedUserIdsByName = new Dictionary<string, int>();
        private static readonly IDictionary<int, string> CachedEmailsByUserId = new Dictionary<int, string>();
        private static readonly IDictionary<int, string> CachedFirstnamesByUserId = new Dictionary<int, string>();
        private static readonly IDictionary<int, string> CachedLastnamesByUserId = new Dictionary<int, string>();

        public static async Task PrepareCachesAsync(GeminiService geminiService)
        {
            // The four loads start here without awaiting, so they run at the same time instead of
            // one after another.
            var nameToUserIds = geminiService.LoadUserIdsByNameAsync();
            var emailsByUserId = geminiService.LoadEmailsByUserIdAsync();
            var firstnamesByUserId = geminiService.LoadFirstnamesByUserIdAsync();
            var lastnamesByUserId = geminiService.LoadLastnamesByUserIdAsync();

            // Results are awaited in order, so if a later load fails, the tables already copied
            // stay filled.
            foreach (var pair in await nameToUserIds)
            {
                CachedUserIdsByName.Add(pair);
            }
            foreach (var pair in await emailsByUserId)
            {
                CachedEmailsByUserId.Add(pair);
            }
            foreach (var pair in await firstnamesByUserId)
            {
                CachedFirstnamesByUserId.Add(pair);
            }
            foreach (var pair in await lastnamesByUserId)
            {
                CachedLastnamesByUserId.Add(pair);
            }
        }

        public static int GetUserIdByName(string name)
        {
            // A name not in the table gives -1, and a null name throws from the dictionary.
            if (CachedUserIdsByName.ContainsKey(name)) return CachedUserIdsByName[name];
            return -1;
        }

        public static string GetEmailByUserId(int userId)
        {
            if (CachedEmailsByUserId.ContainsKey(userId)) return CachedEmailsByUserId[userId];
            // A missing id gives null, which the other two getters also return.
            return null;
        }

        public static string GetFirstnameByUserId(int userId)
        {
            if (CachedFirstnamesByUserId.ContainsKey(userId)) return CachedFirstnamesByUserId[userId];
            return null;
        }

        public static string GetLastnameByUserId(int userId)
        {
            if (CachedLastnamesByUserId.ContainsKey(userId)) return CachedLastnamesByUserId[userId];
            return null;
        }
    }
}
