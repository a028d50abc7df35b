// Stand-in for Twitch's web services: the Helix users and follows API and the bot token file, answered from a small store of test users and tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WebServices
{
    public static partial class TwitchService
    {
        public class User
        {
            public string Id;
            public string Login;
            public string DisplayName;
            public string Token;
        }

        public const string BotLogin = "dubbot";

        public static readonly List<User> Users = new List<User>
        {
            new User { Id = "100001", Login = "dubbot", DisplayName = "DubBot", Token = "dubbot-token" },
            new User { Id = "100002", Login = "streamer", DisplayName = "Streamer", Token = "streamer-token" },
            new User { Id = "100003", Login = "viewer1", DisplayName = "Viewer1", Token = "viewer1-token" },
            new User { Id = "100004", Login = "viewer2", DisplayName = "Viewer2", Token = "viewer2-token" }
        };

        public static User FindByToken(string token)
        {
            return token == null ? null : Users.FirstOrDefault(u => u.Token == token);
        }

        public static User FindByLogin(string login)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        // A chatter the store doesn't know yet gets an account, as everyone in a channel has one.
        public static User GetOrAddUser(string login)
        {
            var user = FindByLogin(login);
            if (user == null)
            {
                user = new User { Id = (100001 + Users.Count).ToString(), Login = login.ToLower(), DisplayName = login };
                Users.Add(user);
            }

            return user;
        }

        public static WebResponseInfo Handle(WebRequestInfo request)
        {
            var uri = request.Uri;
            if (uri.Host == "twitch-access.example")
            {
                return uri.AbsolutePath == "/bot-access-token.txt" ? Respond(200, FindByLogin(BotLogin).Token) : Respond(404, "Not Found");
            }

            // Only the bearer token is checked; real Helix also rejects calls without a Client-Id
            // header, which this stub never reads.
            var authorization = request.Headers?.FirstOrDefault(h => h.Key.Equals("Authorization", StringComparison.OrdinalIgnoreCase)).Value;
            var caller = authorization != null && authorization.StartsWith("Bearer ") ? FindByToken(authorization.Substring(7)) : null;
            if (caller == null)
            {
                return Respond(401, "{\"error\":\"Unauthorized\",\"status\":401,\"message\":\"Invalid OAuth token\"}");
            }

            var path = uri.AbsolutePath.TrimEnd('/');
            var method = request.Method?.ToUpper() ?? "GET";
            if (method == "GET" && path == "/helix/users")
            {
                // Only the first login parameter is read; real Helix accepts several login and id
                // parameters in one call, while id lookups aren't handled here.
                var login = uri.Query.TrimStart('?').Split('&').FirstOrDefault(p => p.StartsWith("login="))?.Substring(6);
                var found = login == null ? new List<User> { caller } : Users.Where(u => u.Login == Uri.UnescapeDataString(login).ToLower()).ToList();
                var data = found.Select(u => new { id = u.Id, login = u.Login, display_name = u.DisplayName });
                return Respond(200, JsonConvert.SerializeObject(new { data }));
            }

            if (method == "POST" && path == "/helix/users/follows")
            {
                var follow = JObject.Parse(Encoding.UTF8.GetString(request.Body ?? new byte[0]));
                Debug.Log($"[twitch] {caller.Login} follows {follow["to_id"]}");
                return Respond(204, "");
            }

            return Respond(404, "{\"error\":\"Not Found\",\"status\":404}");
        }

        private static WebResponseInfo Respond(long status, string body)
        {
            return new WebResponseInfo { StatusCode = status, Body = Encoding.UTF8.GetBytes(body) };
        }
    }
}
