// Replacement for the auth service's user store: the sample users, those who registered, and the
// tokens handed out at sign-in, which expire after the server's token lifetime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace ReplacementServer
{
    public class User
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// The SKUs this user is entitled to; only the data folder grants them.
        /// </summary>
        public List<string> Entitlements { get; set; } = new List<string>();
    }

    public class Token
    {
        public string UserId { get; set; }
        public DateTime Expiry { get; set; }
    }

    /// <summary>
    /// The users: the sample users of data/users.json and those who registered, with the tokens
    /// handed out at sign-in, kept in the state folder. A token ended by a sign-out is forgotten; an
    /// expired or replaced one is kept, so that it can still be renewed.
    /// </summary>
    public class Users
    {
        private readonly string DataUsersFile;
        private readonly string UsersFile;
        private readonly string TokensFile;
        private readonly List<User> All;
        private readonly Dictionary<string, Token> Tokens;

        public TimeSpan TokenLifetime { get; }

        public Users(string dataFolder, TimeSpan tokenLifetime)
        {
            TokenLifetime = tokenLifetime;
            DataUsersFile = Path.Combine(dataFolder, "users.json");
            string state = Path.Combine(dataFolder, "state");
            Directory.CreateDirectory(state);
            UsersFile = Path.Combine(state, "users.json");
            TokensFile = Path.Combine(state, "tokens.json");
            All = Read<List<User>>(File.Exists(UsersFile) ? UsersFile : DataUsersFile) ?? new List<User>();
            Tokens = Read<Dictionary<string, Token>>(TokensFile) ?? new Dictionary<string, Token>();
        }

        /// <summary>
        /// The user whose token the request carries, in the Authorization header or the
        /// credentials XML; null when it carries none. False for a token that is unknown, ended or
        /// expired, which the services refuse with 401.
        /// </summary>
        public bool FromRequest(HttpRequest request, string body, out User user)
        {
            string token = request.Headers.Authorization.ToString();
            if (string.IsNullOrEmpty(token) && body.TrimStart().StartsWith("<"))
                token = (string)XElement.Parse(body).Element("authToken");
            user = FindByToken(token, false);
            return string.IsNullOrEmpty(token) || user != null;
        }

        private User FindByToken(string token, bool expiredToo)
        {
            lock (All)
                return !string.IsNullOrEmpty(token) && Tokens.TryGetValue(token, out var found) && (expiredToo || found.Expiry > DateTime.UtcNow)
                    ? All.FirstOrDefault(u => u.Id == found.UserId) : null;
        }

        public DateTime ExpiryOf(string token)
        {
            lock (All)
                return Tokens[token].Expiry;
        }

        /// <summary>
        /// The SKUs data/users.json grants the user, read afresh, so that a grant or a withdrawal
        /// there counts at once.
        /// </summary>
        public List<string> Entitlements(User user)
        {
            return Read<List<User>>(DataUsersFile)?.FirstOrDefault(u => u.Id == user.Id)?.Entitlements ?? new List<string>();
        }

        /// <summary>
        /// A new token for the user, or null for an unknown user or a wrong password.
        /// </summary>
        public string SignIn(string userName, string password, out User user)
        {
            lock (All)
            {
                user = All.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase) && u.Password == password);
                return user == null ? null : NewToken(user);
            }
        }

        /// <summary>
        /// Adds the user and signs them in; null when the user name is taken or empty.
        /// </summary>
        public string Register(User newUser, out User user)
        {
            lock (All)
            {
                user = null;
                if (string.IsNullOrEmpty(newUser.UserName) || string.IsNullOrEmpty(newUser.Password) || All.Any(u => string.Equals(u.UserName, newUser.UserName, StringComparison.OrdinalIgnoreCase)))
                    return null;
                newUser.Id = Guid.NewGuid().ToString();
                All.Add(newUser);
                Write(UsersFile, All);
                user = newUser;
                return NewToken(newUser);
            }
        }

        /// <summary>
        /// Swaps a token this server issued, expired or not, for a new one, and lets the old one
        /// expire now; null for a token that is not known or was ended.
        /// </summary>
        public string Refresh(string token, out User user)
        {
            lock (All)
            {
                user = FindByToken(token, true);
                if (user == null)
                    return null;
                if (Tokens[token].Expiry > DateTime.UtcNow)
                    Tokens[token].Expiry = DateTime.UtcNow;
                return NewToken(user);
            }
        }

        public void SignOut(string token)
        {
            lock (All)
            {
                if (token != null && Tokens.Remove(token))
                    Write(TokensFile, Tokens);
            }
        }

        private string NewToken(User user)
        {
            string token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Tokens[token] = new Token { UserId = user.Id, Expiry = DateTime.UtcNow + TokenLifetime };
            Write(TokensFile, Tokens);
            return token;
        }

        private static T Read<T>(string file) where T : class
        {
            return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) : null;
        }

        private static void Write<T>(string file, T value)
        {
            File.WriteAllText(file, JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
