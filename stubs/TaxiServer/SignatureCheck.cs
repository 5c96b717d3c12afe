// Stand-in for the taxi company's backend: checks the signature that the app's
// GartaVan.Services.HmacDelegatingHandler puts on every call made for a logged-in user
// (every api/v1/users/{userId}/... call except users/register and users/validatepin).
//
// Header: Authorization: GVHMAC {userId}:{timestamp}:{nonce}:{signature}
//   timestamp = Unix seconds (UTC), nonce = 32 hex digits, new for each request,
//   signature = Base64(HMAC-SHA256(key = Base64Decode(ApiKey),
//               UTF-8 of userId \n METHOD \n path-and-query as sent \n timestamp \n nonce \n Base64(SHA-256(body)))).
// A call is refused (401, ErrorModel body) when the header is missing or malformed, the user is
// unknown, the timestamp is more than 5 minutes off, the nonce was already used, or the signature
// does not match; and (403) when the signer is not the user named in the path.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using TaxiServer.Wire;

namespace TaxiServer
{
    internal static class SignatureCheck
    {
        public const string Scheme = "GVHMAC";
        private static readonly TimeSpan Window = TimeSpan.FromMinutes(5);

        public static Func<HttpContext, RequestDelegate, Task> Middleware(ServerState state)
        {
            return async (context, next) =>
            {
                var segments = (context.Request.Path.Value ?? string.Empty).Trim('/').Split('/');
                bool userCall = segments.Length >= 4 &&
                    string.Equals(segments[0], "api", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(segments[1], "v1", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(segments[2], "users", StringComparison.OrdinalIgnoreCase) &&
                    !(segments.Length == 4 && (string.Equals(segments[3], "register", StringComparison.OrdinalIgnoreCase) ||
                                               string.Equals(segments[3], "validatepin", StringComparison.OrdinalIgnoreCase)));
                if (userCall)
                {
                    var (statusCode, refusal, user) = await VerifyAsync(context, state, segments[3]);
                    if (refusal != null)
                    {
                        state.Log("auth", $"refused {context.Request.Method} {context.Request.Path}: {refusal}");
                        context.Response.Headers.WWWAuthenticate = Scheme;
                        await Json.Error(statusCode, ErrorType.Unknown, refusal).ExecuteAsync(context);
                        return;
                    }
                    context.Items[typeof(UserRecord)] = user;
                }
                await next(context);
            };
        }

        /// <summary>
        /// The text that is signed, the same on both sides.
        /// </summary>
        public static string Canonical(string userId, string method, string pathAndQuery, string timestamp, string nonce, string bodyHash)
        {
            return string.Join("\n", userId, method.ToUpperInvariant(), pathAndQuery, timestamp, nonce, bodyHash);
        }

        private static async Task<(int, string, UserRecord)> VerifyAsync(HttpContext context, ServerState state, string pathUserId)
        {
            string header = context.Request.Headers.Authorization;
            if (string.IsNullOrEmpty(header) || !header.StartsWith(Scheme + " ", StringComparison.Ordinal))
                return (401, "signature missing", null);

            var parts = header.Substring(Scheme.Length + 1).Trim().Split(':');
            if (parts.Length != 4 || !long.TryParse(parts[1], out var seconds))
                return (401, "signature malformed", null);
            string userId = parts[0], timestamp = parts[1], nonce = parts[2];

            UserRecord user;
            lock (state.Sync)
            {
                state.Users.TryGetValue(userId, out user);
            }
            if (user == null)
                return (401, "unknown user", null);

            var sentAt = DateTimeOffset.FromUnixTimeSeconds(seconds);
            if ((DateTimeOffset.UtcNow - sentAt).Duration() > Window)
                return (401, "signature expired", null);

            context.Request.EnableBuffering();
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                await context.Request.Body.CopyToAsync(buffer);
                body = buffer.ToArray();
            }
            context.Request.Body.Position = 0;

            string pathAndQuery = context.Features.Get<IHttpRequestFeature>().RawTarget;
            string canonical = Canonical(userId, context.Request.Method, pathAndQuery, timestamp, nonce,
                Convert.ToBase64String(SHA256.HashData(body)));
            byte[] expected = HMACSHA256.HashData(Convert.FromBase64String(user.User.ApiKey), Encoding.UTF8.GetBytes(canonical));
            byte[] given;
            try
            {
                given = Convert.FromBase64String(parts[3]);
            }
            catch (FormatException)
            {
                return (401, "signature malformed", null);
            }
            if (!CryptographicOperations.FixedTimeEquals(expected, given))
                return (401, "signature invalid", null);

            lock (state.Sync)
            {
                if (state.SeenNonces.ContainsKey(nonce))
                    return (401, "nonce already used", null);
                state.SeenNonces[nonce] = sentAt;
                foreach (var old in state.SeenNonces.Where(n => DateTimeOffset.UtcNow - n.Value > Window + Window).Select(n => n.Key).ToList())
                {
                    state.SeenNonces.Remove(old);
                }
            }

            if (!string.Equals(userId, pathUserId, StringComparison.OrdinalIgnoreCase))
                return (403, "signed by another user", null);

            return (200, null, user);
        }
    }

    internal static class HttpContextUserExtensions
    {
        /// <summary>
        /// The user whose signature the call carried.
        /// </summary>
        public static UserRecord SignedUser(this HttpContext context)
        {
            return (UserRecord)context.Items[typeof(UserRecord)];
        }
    }
}
