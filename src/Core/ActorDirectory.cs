/*
 * Keeps a map from actor number to account id, fed by Record and read by UserIdOf and
 * DepartedTwins, to find earlier actors of the same account that are no longer in the room.
 */
using System;
using System.Collections.Generic;

namespace CampfireCards.Core
{
    // The twin finder: which actor belongs to which account, learned from each new-character sync (pure).
    public sealed class ActorDirectory
    {
        private readonly Dictionary<int, string> _userIds = new Dictionary<int, string>();

        // Ids the game leaves blank or zero on some clients - recording those would merge unrelated players.
        public static bool ValidId(string userId)
        {
            return !string.IsNullOrEmpty(userId) && userId != "0";
        }

        public void Record(int actor, string userId)
        {
            // An invalid id leaves any earlier entry for the actor untouched; a valid one replaces
            // it.
            if (ValidId(userId))
                _userIds[actor] = userId;
        }

        public string UserIdOf(int actor)
        {
            string uid;
            return _userIds.TryGetValue(actor, out uid) ? uid : null;
        }

        // Actors recorded under the same account whose bodies are not here anymore, in a stable order.
        public List<int> DepartedTwins(int actor, string userId, ICollection<int> actorsInRoom)
        {
            var departed = new List<int>();
            if (!ValidId(userId))
                return departed;
            foreach (var kvp in _userIds)
                if (kvp.Key != actor && kvp.Value == userId && !actorsInRoom.Contains(kvp.Key))
                    departed.Add(kvp.Key);
            // Sorting ascending gives one fixed order, since dictionary enumeration order is not
            // defined. Example: entries {3: A, 5: A, 7: B}, actor 9 with A and room {5, 9} give
            // [3].
            departed.Sort();
            return departed;
        }

        public void Reset() { _userIds.Clear(); }
    }
}
