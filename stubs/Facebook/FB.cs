// Stands in for Facebook.Unity.FB (Facebook SDK for Unity). Plain stand-in: no network. A login
// grants the permissions asked for and signs in as the local user named by the settings FB_USER_ID
// and FB_USER_NAME (friends from FB_FRIENDS, "id:Name,id:Name"); FB.API answers "me..." queries for
// that user and "me/apprequests" from the requests FB.AppRequest stored in this process. Callbacks
// run on the next engine frame, as the SDK calls back later rather than inside the call.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>Static entry point of the Facebook SDK.</summary>
    public static class FB
    {
        private const string PictureUrl = "https://graph.facebook.com/{0}/picture?type=large";

        private static readonly List<Action> _pending = new List<Action>();
        private static readonly List<StoredRequest> _requests = new List<StoredRequest>();
        private static readonly HashSet<string> _declineNextLogin = new HashSet<string>();
        private static bool _hooked;
        private static long _nextId = 800000000000001;
        private static string _userName;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// Marks the SDK ready at once and ignores onHideUnity and authResponse. The SDK calls
        /// onHideUnity when its dialogs hide or show the game, but nothing here ever calls it.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            Later(() =>
            {
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        /// <summary>
        /// Shows no login dialog, so the user can never cancel. Unlike the SDK, it also does not
        /// need FB.Init to have run first. Permissions are refused only when DeclinePermission
        /// asked for it.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            List<string> asked = permissions == null ? new List<string>() : permissions.ToList();
            List<string> granted = asked.Where(p => !_declineNextLogin.Contains(p)).ToList();
            List<string> declined = asked.Where(p => _declineNextLogin.Contains(p)).ToList();
            _declineNextLogin.Clear();

            string userId = Engine.Setting("FB_USER_ID", "100000000000001");
            _userName = Engine.Setting("FB_USER_NAME", "Local Player");
            AccessToken token = new AccessToken("local-token-" + userId, userId, granted);
            AccessToken.CurrentAccessToken = token;

            JObject raw = new JObject
            {
                ["access_token"] = token.TokenString,
                ["user_id"] = userId,
                ["permissions"] = string.Join(",", granted),
                ["granted_permissions"] = new JArray(granted),
                ["declined_permissions"] = new JArray(declined)
            };
            FBResult result = new FBResult(raw.ToString(Formatting.None));
            Call(callback, result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// Ignores formData and answers POST like GET, so nothing is written. The SDK sends both to
        /// the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Call(callback, Answer(query, method));
        }

        /// <summary>
        /// Ignores filters, excludeIds, maxRecipients and title, and shows no request dialog to
        /// choose friends in. The recipients are exactly the to list.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (!IsLoggedIn)
            {
                Call(callback, Error("The user is not logged in"));
                return;
            }

            string requestId = (_nextId++).ToString();
            List<string> recipients = to == null ? new List<string>() : to.ToList();
            foreach (string recipient in recipients)
            {
                _requests.Add(new StoredRequest
                {
                    Id = requestId + "_" + recipient,
                    ToId = recipient,
                    FromId = AccessToken.CurrentAccessToken.UserId,
                    FromName = _userName,
                    Message = message,
                    Data = data
                });
            }

            JObject raw = new JObject { ["request"] = requestId, ["to"] = new JArray(recipients) };
            Call(callback, new FBResult(raw.ToString(Formatting.None)));
        }

        /// <summary>
        /// Shows no share dialog and ignores toId and every link and picture argument. It only
        /// answers with a new post id for the signed-in user.
        /// </summary>
        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            if (!IsLoggedIn)
            {
                Call(callback, Error("The user is not logged in"));
                return;
            }

            JObject raw = new JObject { ["id"] = AccessToken.CurrentAccessToken.UserId + "_" + (_nextId++) };
            Call(callback, new FBResult(raw.ToString(Formatting.None)));
        }

        /// <summary>Not SDK API (test hook): the next login refuses this permission.</summary>
        public static void DeclinePermission(string permission)
        {
            _declineNextLogin.Add(permission);
        }

        /// <summary>Not SDK API (test hook): signed out, not initialized, no stored requests or pending callbacks.</summary>
        public static void ResetStandIn()
        {
            AccessToken.CurrentAccessToken = null;
            IsInitialized = false;
            _pending.Clear();
            _requests.Clear();
            _declineNextLogin.Clear();
        }

        private static FBResult Answer(string query, HttpMethod method)
        {
            if (!IsLoggedIn)
            {
                return Error("The user is not logged in");
            }

            string path = query.TrimStart('/');
            string arguments = string.Empty;
            int question = path.IndexOf('?');
            if (question >= 0)
            {
                arguments = path.Substring(question + 1);
                path = path.Substring(0, question);
            }

            string userId = AccessToken.CurrentAccessToken.UserId;
            if (method == HttpMethod.DELETE)
            {
                if (path == "me/permissions" || _requests.RemoveAll(r => r.Id == path) > 0)
                {
                    return new FBResult("{\"success\":true}");
                }

                return Error("Unsupported delete request");
            }

            if (path == "me/picture" || path.EndsWith("/picture"))
            {
                // Gives a blank 320 by 320 texture, not a downloaded profile image.
                return new FBResult(string.Empty) { Texture = new Texture2D(320, 320) };
            }

            if (path == "me/apprequests")
            {
                JArray data = new JArray(_requests.Where(r => r.ToId == userId).Select(r => new JObject
                {
                    ["id"] = r.Id,
                    ["application"] = new JObject { ["name"] = "Game", ["id"] = "0" },
                    ["from"] = new JObject { ["id"] = r.FromId, ["name"] = r.FromName },
                    ["to"] = new JObject { ["id"] = r.ToId, ["name"] = _userName },
                    ["message"] = r.Message,
                    ["data"] = r.Data,
                    ["created_time"] = "2017-01-01T00:00:00+0000"
                }));
                return new FBResult(new JObject { ["data"] = data }.ToString(Formatting.None));
            }

            if (path == "me")
            {
                return new FBResult(Me(userId, arguments).ToString(Formatting.None));
            }

            return Error("Unsupported get request: " + query);
        }

        private static JObject Me(string userId, string arguments)
        {
            string fields = "id,name";
            foreach (string argument in arguments.Split('&'))
            {
                if (argument.StartsWith("fields="))
                {
                    fields = Uri.UnescapeDataString(argument.Substring("fields=".Length));
                }
            }

            JObject me = new JObject();
            foreach (string field in TopLevelFields(fields))
            {
                switch (field)
                {
                    case "id":
                        me["id"] = userId;
                        break;
                    case "name":
                        me["name"] = _userName;
                        break;
                    case "first_name":
                        me["first_name"] = _userName.Split(' ')[0];
                        break;
                    case "last_name":
                        me["last_name"] = _userName.Contains(" ") ? _userName.Substring(_userName.IndexOf(' ') + 1) : string.Empty;
                        break;
                    // Email and gender are fixed made-up values built from the user id, not read
                    // from any profile.
                    case "email":
                        me["email"] = "player" + userId + "@example.com";
                        break;
                    case "gender":
                        me["gender"] = "male";
                        break;
                    case "picture":
                        me["picture"] = Picture(userId);
                        break;
                    case "friends":
                        JArray friends = new JArray(Friends().Select(f => new JObject { ["id"] = f.Key, ["name"] = f.Value, ["picture"] = Picture(f.Key) }));
                        me["friends"] = new JObject { ["data"] = friends, ["summary"] = new JObject { ["total_count"] = friends.Count } };
                        break;
                    case "invitable_friends":
                        me["invitable_friends"] = new JObject { ["data"] = new JArray() };
                        break;
                    case "devices":
                        me["devices"] = new JArray(new JObject { ["os"] = "Android" });
                        break;
                }
            }

            me["id"] = userId;
            return me;
        }

        /// <summary>Field names at the top level of a Graph "fields" list, e.g. "friends.fields(id,name)" gives "friends".</summary>
        private static IEnumerable<string> TopLevelFields(string fields)
        {
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= fields.Length; i++)
            {
                char c = i < fields.Length ? fields[i] : ',';
                if (c == '(' || c == '{')
                {
                    depth++;
                }
                else if (c == ')' || c == '}')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    string part = fields.Substring(start, i - start).Trim();
                    int end = part.IndexOfAny(new[] { '.', '(', '{' });
                    yield return end < 0 ? part : part.Substring(0, end);
                    start = i + 1;
                }
            }
        }

        private static JObject Picture(string id)
        {
            return new JObject { ["data"] = new JObject { ["is_silhouette"] = false, ["url"] = string.Format(PictureUrl, id) } };
        }

        private static IEnumerable<KeyValuePair<string, string>> Friends()
        {
            foreach (string entry in Engine.Setting("FB_FRIENDS", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = entry.IndexOf(':');
                yield return colon < 0
                    ? new KeyValuePair<string, string>(entry.Trim(), entry.Trim())
                    : new KeyValuePair<string, string>(entry.Substring(0, colon).Trim(), entry.Substring(colon + 1).Trim());
            }
        }

        private static FBResult Error(string message)
        {
            JObject raw = new JObject { ["error"] = new JObject { ["message"] = message, ["code"] = 100 } };
            return new FBResult(raw.ToString(Formatting.None), message);
        }

        private static void Call<T>(FacebookDelegate<T> callback, FBResult result) where T : IResult
        {
            if (callback != null)
            {
                Later(() => callback((T)(IResult)result));
            }
        }

        /// <summary>Runs the action on the next engine frame.</summary>
        private static void Later(Action action)
        {
            if (!_hooked)
            {
                Engine.FrameTick += RunPending;
                _hooked = true;
            }

            _pending.Add(action);
        }

        private static void RunPending()
        {
            // Callbacks added while these run wait for the next frame; one that throws leaves the rest for the next frame.
            int count = _pending.Count;
            while (count-- > 0 && _pending.Count > 0)
            {
                Action action = _pending[0];
                _pending.RemoveAt(0);
                action();
            }
        }

        private class StoredRequest
        {
            public string Id;
            public string ToId;
            public string FromId;
            public string FromName;
            public string Message;
            public string Data;
        }
    }
}
