// Game server stand-in (a plain stand-in for the game's servers): the web API under .../game-data/index.php/.
// Each answer is the "result" object of the envelope {"result":{"code":0,"message":...,...}}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        private static readonly string[] NumberFields =
        {
            "gold", "xp", "level", "done_deals", "talent_points", "sustainable_territories", "unsustainable_territories",
            "investor_points", "entreprenour_points", "challenge_points", "life",
        };

        private static readonly string[] ListFields = { "concluded_biz_cards", "bought_biz_cards", "concluded_challenge_cards" };

        private readonly Dictionary<string, Func<Call, JObject>> _routes;

        private Dictionary<string, Func<Call, JObject>> Routes()
        {
            return new Dictionary<string, Func<Call, JObject>>(StringComparer.OrdinalIgnoreCase)
            {
                ["users/login"] = Login,
                ["users/setdata"] = SetData,
                ["users/getdata"] = c => Ok(new JArray(UserData(Store.User(c["fbid"])))),
                ["users/getitems"] = c => Ok(new JArray(Store.User(c["fbid"]).Items.Select(i => new JObject { ["code"] = i }))),
                ["users/checklifetimeout"] = c => Ok(Lives(Store.User(c["fbid"]))),
                ["users/uselife"] = UseLife,
                ["users/resetlife"] = ResetLife,
                ["users/listinvitableusers"] = c => Ok(new JArray(Store.Users.Values.Where(u => u.Fbid != c["fbid"]).Select(Person))),
                ["users/inviteusers"] = InviteUsers,
                ["users/choosingterritoryinroom"] = ChoosingTerritory,
                ["games/checkterritorytimeoutinroom"] = TerritoryTimeouts,
                ["games/creategame"] = CreateGame,
                ["games/enterGameAndDontRemoveFromInvites"] = InRoom(EnterGame, joining: true),
                ["games/registeruserinvitation"] = InRoom(RegisterInvitation),
                ["games/removeinvitation"] = RemoveInvitation,
                ["games/declineinvitation"] = DeclineInvitation,
                ["games/listinvitedgames"] = c => Ok(new JArray(OpenGames().Where(g => g.Invited.Contains(c["fbid"])).Select(Invitation))),
                ["games/listmyinvitations"] = c => Ok(new JArray(OpenGames().Where(g => g.CreatedBy == c["fbid"]).Select(Invitation))),
                ["games/listgameusers"] = c => Ok(new JArray((Store.Game(c["room_name"])?.Players ?? new List<string>()).Select(f => Person(Store.User(f))))),
                ["games/getRoomStatus"] = c => Ok(new JObject { ["is_closed"] = Store.Game(c["room_name"])?.Open == true ? 0 : 1 }),
                ["games/closeRoom"] = InRoom(CloseRoom),
                ["games/startgame/v2"] = InRoom(StartGame),
                ["games/gamenextturntimeoutv2"] = InRoom(NextTurnTimeout),
                ["games/endturn/v2"] = InRoom(EndTurn),
                ["games/abandongame"] = AbandonGame,
                ["games/listmyplayinggamesv2"] = PlayingGames,
                ["server/newglobalranking"] = Ranking,
                ["server/createmessagebycode"] = CreateMessage,
                ["student/listFromGroup"] = c => Ok(new JArray(Student(Store.User(c["screenName"])))),
                ["student"] = c => c.Token != null && Store.TokenUsers.ContainsKey(c.Token)
                    ? Ok(new JArray(Student(Store.User(Store.TokenUsers[c.Token]))))
                    : Fail("unknown student"),
            };
        }

        private static JObject Ok(JToken data = null)
        {
            var result = new JObject { ["code"] = 0, ["message"] = "ok" };
            if (data != null)
            {
                result["data"] = data;
            }
            return result;
        }

        private static JObject Fail(string message)
        {
            return new JObject { ["code"] = 1, ["message"] = message };
        }

        /// <summary>A route about an existing room (one not closed, when joining): "room not found" for any other room_name.</summary>
        private Func<Call, JObject> InRoom(Func<Call, Game, JObject> route, bool joining = false)
        {
            return c =>
            {
                Game game = Store.Game(c["room_name"]);
                return game == null || (joining && game.Closed) ? Fail("room not found") : route(c, game);
            };
        }

        private int SecondsLeft(DateTime since, int length)
        {
            return Math.Max(0, (int)Math.Ceiling(length - (Now() - since).TotalSeconds));
        }

        // Users

        private JObject Login(Call c)
        {
            User user = Store.User(c["fbid"]);
            user.Name = c["name"] ?? user.Name;
            user.Email = c["email"];
            user.Device = c["device"];

            // The daily bonus: the first sign-in of a day answers the run of days in a row before today, later ones 0.
            DateTime today = Now().Date;
            int streak = 0;
            if (user.LastLoginDay != today)
            {
                user.DayStreak = user.LastLoginDay == today.AddDays(-1) ? user.DayStreak + 1 : 1;
                user.LastLoginDay = today;
                streak = user.DayStreak - 1;
            }
            return Ok(new JObject { ["day_streak"] = streak, ["user_id"] = user.Id });
        }

        /// <summary>Every field but fbid comes encrypted with the game's Encryption.EncryptString.</summary>
        private JObject SetData(Call c)
        {
            User user = Store.User(c["fbid"]);
            foreach (string name in c.Names.Where(n => n != "fbid"))
            {
                string value;
                try
                {
                    value = FormDecryption.Decrypt(c[name]);
                }
                catch (FormatException)
                {
                    return Fail("cannot decrypt " + name);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    return Fail("cannot decrypt " + name);
                }
                user.Data[name] = value;
            }
            return Ok();
        }

        private JObject UserData(User user)
        {
            var data = new JObject { ["user_id"] = user.Id, ["fbid"] = user.Fbid, ["name"] = user.Name };
            foreach (string field in NumberFields)
            {
                data[field] = user.Number(field, field == "level" ? 1 : 0);
            }
            foreach (string field in ListFields)
            {
                string value;
                data[field] = user.Data.TryGetValue(field, out value) ? value : null;
            }
            data["multiplayer_rooms_created"] = Store.RoomsCreatedBy(user.Fbid);
            return data;
        }

        private static JObject Person(User user)
        {
            return new JObject { ["fbid"] = user.Fbid, ["name"] = user.Name, ["picture"] = "https://graph.facebook.com/" + user.Fbid + "/picture" };
        }

        private static JObject Student(User user)
        {
            return new JObject { ["fbid"] = user.Fbid, ["name"] = user.Name, ["talent_points"] = user.Number("talent_points") };
        }

        // Lives: three, each back LifeSeconds after it was used.

        private JObject Lives(User user)
        {
            var data = new JObject();
            int remaining = 0;
            for (int i = 0; i < 3; i++)
            {
                if (user.LifeBack[i] != null && user.LifeBack[i] <= Now())
                {
                    user.LifeBack[i] = null;
                }
                remaining += user.LifeBack[i] == null ? 1 : 0;
                data["life_" + (i + 1) + "_timeout"] = user.LifeBack[i] == null ? 0 : (int)Math.Ceiling((user.LifeBack[i].Value - Now()).TotalSeconds);
            }
            data["remaining_life"] = remaining;
            return data;
        }

        private JObject UseLife(Call c)
        {
            User user = Store.User(c["fbid"]);
            Lives(user);
            // The highest free slot goes: with three lives slot 3, then 2, then 1.
            for (int i = 2; i >= 0; i--)
            {
                if (user.LifeBack[i] == null)
                {
                    user.LifeBack[i] = Now().AddSeconds(LifeSeconds);
                    return Ok(Lives(user));
                }
            }
            return Fail("no lives left");
        }

        private JObject ResetLife(Call c)
        {
            User user = Store.User(c["fbid"]);
            user.LifeBack = new DateTime?[3];
            return Ok(Lives(user));
        }

        // Invitations and rooms

        private IEnumerable<Game> OpenGames()
        {
            return Store.Games.Values.Where(g => g.Open && SecondsLeft(g.CreatedAt, RoomSeconds) > 0);
        }

        private JObject Invitation(Game game)
        {
            return new JObject
            {
                ["room_name"] = game.RoomName,
                ["created_by_fbid"] = game.CreatedBy,
                ["created_by_name"] = Store.User(game.CreatedBy).Name,
                ["room_timeout_in_seconds"] = SecondsLeft(game.CreatedAt, RoomSeconds),
                ["total_invited"] = game.TotalInvited,
                ["inroom_users"] = game.Players.Count,
                ["max_turns"] = game.MaxTurns,
            };
        }

        private JObject CreateGame(Call c)
        {
            if (Store.Game(c["room_name"]) != null)
            {
                return Fail("room already exists");
            }
            Game game = Store.Game(c["room_name"], c["fbid"], Now());
            game.MaxTurns = int.Parse(c["max_turns"]);
            game.TotalInvited = int.Parse(c["total_invited"]);
            return Ok(new JObject { ["room_name"] = game.RoomName });
        }

        private JObject InviteUsers(Call c)
        {
            Game game = Store.Game(c["room_name"], c["fbid"], Now());
            foreach (string fbid in c["fbids_list"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Invite(game, fbid);
            }
            return Ok();
        }

        private static void Invite(Game game, string fbid)
        {
            if (!game.Invited.Contains(fbid) && !game.Players.Contains(fbid))
            {
                game.Invited.Add(fbid);
            }
        }

        private JObject RegisterInvitation(Call c, Game game)
        {
            Invite(game, c["fbid"]);
            return Ok();
        }

        /// <summary>Joins the room; the invitation stays until games/removeinvitation.</summary>
        private JObject EnterGame(Call c, Game game)
        {
            User user = Store.User(c["fbid"]);
            if (!game.Players.Contains(user.Fbid))
            {
                game.Players.Add(user.Fbid);
            }
            JObject result = Ok();
            result["user_id"] = user.Id;
            return result;
        }

        private JObject RemoveInvitation(Call c)
        {
            Game game = Store.Game(c["room_name"]);
            User user = Store.Users.Values.FirstOrDefault(u => u.Id.ToString() == c["user_id"]);
            if (game != null && user != null)
            {
                game.Invited.Remove(user.Fbid);
            }
            return Ok();
        }

        private JObject DeclineInvitation(Call c)
        {
            Store.Game(c["room_name"])?.Invited.Remove(c["fbid"]);
            return Ok();
        }

        private JObject CloseRoom(Call c, Game game)
        {
            game.Closed = true;
            return Ok();
        }

        private JObject AbandonGame(Call c)
        {
            Game game = Store.Game(c["room_name"]);
            if (game != null)
            {
                game.Players.Remove(c["fbid"]);
                game.Invited.Remove(c["fbid"]);
            }
            return Ok();
        }

        // Choosing territories: each player has ChooseTerritorySeconds from the first time the server hears of it.

        private JObject ChoosingTerritory(Call c)
        {
            Game game = Store.Game(c["room_name"], c["fbid"], Now());
            Choosing(game, c["fbid"]);
            return Ok();
        }

        private void Choosing(Game game, string fbid)
        {
            if (!game.Players.Contains(fbid))
            {
                game.Players.Add(fbid);
            }
            if (!game.ChoosingSince.ContainsKey(fbid))
            {
                game.ChoosingSince[fbid] = Now();
            }
        }

        private JObject TerritoryTimeouts(Call c)
        {
            // The asking player always gets an entry: its screen asks again until it has one.
            string fbid = c["fbid"];
            Game game = fbid != null ? Store.Game(c["room_name"], fbid, Now()) : Store.Game(c["room_name"]);
            if (game == null)
            {
                return Ok(new JArray());
            }
            if (fbid != null)
            {
                Choosing(game, fbid);
            }
            return Ok(new JArray(game.ChoosingSince.Select(p => new JObject
            {
                ["fbid"] = p.Key,
                ["timeout"] = SecondsLeft(p.Value, ChooseTerritorySeconds),
            })));
        }

        // Turns

        private JObject StartGame(Call c, Game game)
        {
            game.Started = true;
            if (!game.Players.Contains(c["fbid"]))
            {
                game.Players.Add(c["fbid"]);
            }
            game.TurnOrder[c["fbid"]] = int.Parse(c["turn_order"]);
            return Ok();
        }

        /// <summary>Seconds left in the turn; once it is over, how many whole turns passed (and the clock moves on by them).</summary>
        private JObject NextTurnTimeout(Call c, Game game)
        {
            if (c["reset"] == "1" || game.TurnStart == null)
            {
                game.TurnStart = Now();
            }
            int pastTurns = (int)((Now() - game.TurnStart.Value).TotalSeconds / TurnSeconds);
            game.TurnStart = game.TurnStart.Value.AddSeconds((double)pastTurns * TurnSeconds);
            game.Turn += pastTurns;
            int timeout = pastTurns > 0 ? 0 : SecondsLeft(game.TurnStart.Value, TurnSeconds);
            return Ok(new JObject { ["next_turn_timeout_in_seconds"] = timeout, ["past_turns"] = pastTurns, ["turn"] = game.Turn });
        }

        private JObject EndTurn(Call c, Game game)
        {
            game.Turn++;
            game.TurnStart = Now();
            return Ok();
        }

        private JObject PlayingGames(Call c)
        {
            return Ok(new JArray(Store.Games.Values.Where(g => g.Started && g.Players.Contains(c["fbid"])).Select(g => new JObject
            {
                ["room_name"] = g.RoomName,
                ["created_by_fbid"] = g.CreatedBy,
                ["created_by_name"] = Store.User(g.CreatedBy).Name,
                ["max_turns"] = g.MaxTurns,
                ["timeout"] = g.TurnStart == null ? TurnSeconds : SecondsLeft(g.TurnStart.Value, TurnSeconds),
            })));
        }

        // Rankings and messages

        /// <summary>order 1: completed business (done_deals), 2: sustainable territories, 3: talents.</summary>
        private JObject Ranking(Call c)
        {
            string field = c["order"] == "2" ? "sustainable_territories" : c["order"] == "3" ? "talent_points" : "done_deals";
            int limit = int.Parse(c["limit"] ?? "10");
            JObject result = Ok();
            result["ranking"] = new JArray(Store.Users.Values.OrderByDescending(u => u.Number(field)).ThenBy(u => u.Id).Take(limit).Select(u => new JObject
            {
                ["fbid"] = u.Fbid,
                ["name"] = u.Name,
                ["done_deals"] = u.Number("done_deals"),
                ["sustainable_territories"] = u.Number("sustainable_territories"),
                ["talent_points"] = u.Number("talent_points"),
            }));
            return result;
        }

        private JObject CreateMessage(Call c)
        {
            foreach (string fbid in (c["fbids"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Store.Messages.Add(new PushMessage { ToFbid = fbid, Code = c["code"], RoomName = c["room_name"] });
            }
            return Ok();
        }
    }
}
