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

    /// <summary>
    /// The users: the sample users of data/users.json and those who registered, with the tokens
    /// handed out at sign-in, kept in the state folder.
    /// </summary>
    public class Users
    {
        private readonly string UsersFile;
        private readonly string TokensFile;
        private readonly List<User> All;
        private readonly Dictionary<string, string> Tokens;

        public Users(string dataFolder)
        {
            string state = Path.Combine(dataFolder, "state");
            Directory.CreateDirectory(state);
            UsersFile = Path.Combine(state, "users.json");
            TokensFile = Path.Combine(state, "tokens.json");
            All = Read<List<User>>(File.Exists(UsersFile) ? UsersFile : Path.Combine(dataFolder, "users.json")) ?? new List<User>();
            Tokens = Read<Dictionary<string, string>>(TokensFile) ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// The user whose token the request carries, in the Authorization header or the
        /// credentials XML; null when signed out.
        /// </summary>
        public User FromRequest(HttpRequest request, string body)
        {
            string token = request.Headers.Authorization.ToString();
            if (string.IsNullOrEmpty(token) && body.TrimStart().StartsWith("<"))
                token = (string)XElement.Parse(body).Element("authToken");
            return FindByToken(token);
        }

        public User FindByToken(string token)
        {
            lock (All)
                return !string.IsNullOrEmpty(token) && Tokens.TryGetValue(token, out var id) ? All.FirstOrDefault(u => u.Id == id) : null;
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
                newUser.Entitlements = new List<string>();
                All.Add(newUser);
                Write(UsersFile, All);
                user = newUser;
                return NewToken(newUser);
            }
        }

        /// <summary>
        /// Swaps a valid token for a new one; null for a token that is not known.
        /// </summary>
        public string Refresh(string token, out User user)
        {
            lock (All)
            {
                user = FindByToken(token);
                if (user == null)
                    return null;
                Tokens.Remove(token);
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
            Tokens[token] = user.Id;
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
