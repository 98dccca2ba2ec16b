// Game server stand-in (a plain stand-in for the game's servers): what the server keeps in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    /// <summary>A player known to the server, keyed by Facebook id.</summary>
    public class User
    {
        public int Id;
        public string Fbid;
        public string Name = string.Empty;
        public string Email;
        public string Device;

        /// <summary>Values stored with users/setdata (decrypted), by form field: gold, xp, level, done_deals, ...</summary>
        public Dictionary<string, string> Data = new Dictionary<string, string>();

        /// <summary>Codes of the items (skills) the player owns, answered by users/getitems.</summary>
        public List<string> Items = new List<string>();

        /// <summary>When each of the three lives comes back; null while that life is there.</summary>
        public DateTime?[] LifeBack = new DateTime?[3];

        public DateTime? LastLoginDay;
        public int DayStreak;

        /// <summary>A stored number, or the fallback when the field was never set.</summary>
        public int Number(string field, int fallback = 0)
        {
            string value;
            int number;
            return Data.TryGetValue(field, out value) && int.TryParse(value, out number) ? number : fallback;
        }
    }

    /// <summary>A multiplayer game (one room), from its creation to its end.</summary>
    public class Game
    {
        public string RoomName;
        public string CreatedBy;
        public int MaxTurns;
        public int TotalInvited;
        public DateTime CreatedAt;

        /// <summary>Set by games/closeRoom: nobody else may join.</summary>
        public bool Closed;

        /// <summary>Set by games/startgame/v2.</summary>
        public bool Started;

        /// <summary>Facebook ids of the players in the room, in the order they came in.</summary>
        public List<string> Players = new List<string>();

        /// <summary>Facebook ids invited and not yet in, nor declined.</summary>
        public List<string> Invited = new List<string>();

        /// <summary>Seat of each player given by games/startgame/v2.</summary>
        public Dictionary<string, int> TurnOrder = new Dictionary<string, int>();

        /// <summary>When each player began choosing a territory.</summary>
        public Dictionary<string, DateTime> ChoosingSince = new Dictionary<string, DateTime>();

        /// <summary>Start of the current turn; null until the first turn timeout request.</summary>
        public DateTime? TurnStart;
        public int Turn;

        public bool Open
        {
            get { return !Closed && !Started; }
        }
    }

    /// <summary>A push message asked for with server/createmessagebycode.</summary>
    public class PushMessage
    {
        public string ToFbid;
        public string Code;
        public string RoomName;
    }

    /// <summary>Users, games and push messages. Tests read and seed it directly (lock it while the server runs).</summary>
    public class Store
    {
        public Dictionary<string, User> Users = new Dictionary<string, User>();
        public Dictionary<string, Game> Games = new Dictionary<string, Game>();
        public List<PushMessage> Messages = new List<PushMessage>();

        /// <summary>Access token of each signed-in user (from the Token header), for the calls that name no user.</summary>
        public Dictionary<string, string> TokenUsers = new Dictionary<string, string>();

        /// <summary>The user with this Facebook id, added when unknown.</summary>
        public User User(string fbid)
        {
            User user;
            if (!Users.TryGetValue(fbid, out user))
            {
                user = new User { Id = Users.Count + 1, Fbid = fbid };
                Users[fbid] = user;
            }
            return user;
        }

        public Game Game(string roomName)
        {
            Game game;
            return Games.TryGetValue(roomName, out game) ? game : null;
        }

        /// <summary>The game of this room, added (created by fbid) when unknown.</summary>
        public Game Game(string roomName, string fbid, DateTime now)
        {
            Game game = Game(roomName);
            if (game == null)
            {
                game = new Game { RoomName = roomName, CreatedBy = fbid, CreatedAt = now };
                game.Players.Add(fbid);
                Games[roomName] = game;
            }
            return game;
        }

        public int RoomsCreatedBy(string fbid)
        {
            return Games.Values.Count(g => g.CreatedBy == fbid);
        }
    }
}
