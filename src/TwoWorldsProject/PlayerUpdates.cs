/*
 * Forwards SmartFox user updates to ServerDataProcessor, one user per call.
 */
using System.Collections.Generic;
using Sfs2X.Entities;

namespace TwoWorldsProject
{
    public static class PlayerUpdates
    {
        public static void UpdatePlayerData(User user)
        {
            ServerDataProcessor.UpdatePlayer(user);
        }
        public static void RemovePlayers(List<User> users)
        {
            // Users are handled in list order; an empty list makes no calls.
            for (int i = 0; i < users.Count; i++)
            {
                ServerDataProcessor.RemovePlayer(users[i]);
            }
        }

        public static void AddPlayers(List<User> users)
        {
            for (int i = 0; i < users.Count; i++)
            {
                ServerDataProcessor.AddPlayer(users[i]);
            }
        }
    }
}
