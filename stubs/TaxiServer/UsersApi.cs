// Stand-in for the taxi company's backend: start-up checks (system/status, client/validate,
// version) and the user calls (register with the PIN "SMS" printed to the log, validatepin issuing
// the user id and ApiKey, profile update, delete, language, terms of service, feedback, push token).
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using TaxiServer.Wire;

namespace TaxiServer
{
    internal static class UsersApi
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // A1: reachable without login; the language only picks the description's language.
            app.MapGet("/system/status/{lang}", (string lang) =>
            {
                bool online = state.Settings.SystemOnline;
                string description = state.Settings.SystemDescription;
                if (string.IsNullOrEmpty(description))
                {
                    description = lang == "fi"
                        ? (online ? "Palvelu toiminnassa" : "Palvelu ei ole käytettävissä")
                        : lang == "sv"
                            ? (online ? "Tjänsten är i drift" : "Tjänsten är inte tillgänglig")
                            : (online ? "Service online" : "Service not available");
                }
                return Json.Ok(new SystemValidationResultDto { Online = online, Description = description });
            });

            // A2: the flags come from the settings and from what the server knows of the user.
            app.MapPost("/api/v1/client/validate", async (HttpRequest request) =>
            {
                var validation = await Json.ReadAsync<ClientValidationDto>(request);
                if (validation == null)
                    return Json.Error(400, ErrorType.Validation, "client validation body missing");

                var settings = state.Settings;
                var result = new ClientValidationResultDto
                {
                    ApplicationAvailable = true,
                    ForceUpdate = validation.ClientVersion < settings.MinimumClientVersion,
                    AppPaymentDisabled = settings.AppPaymentDisabled,
                    TripSharingDisabled = settings.TripSharingDisabled,
                    PayAtTaxiDisabled = settings.PayAtTaxiDisabled,
                    MessageToUser = settings.MessageToUser,
                    MessageListToUser = settings.MessageListToUser.ToList(),
                };
                if (!string.IsNullOrEmpty(validation.UserID))
                {
                    UserRecord user;
                    lock (state.Sync)
                    {
                        state.Users.TryGetValue(validation.UserID, out user);
                    }
                    if (user == null)
                    {
                        // The server does not know this device's login (e.g. it was restarted and
                        // forgot its users): the app drops the login and registers again.
                        result.DeviceDeleted = true;
                    }
                    else
                    {
                        result.AskTermsOfService = settings.AskTermsOfService && !user.TermsAccepted;
                        result.UserDeleted = user.IsIn(settings.DeletedUsers);
                        result.UserDisabled = user.IsIn(settings.DisabledUsers);
                        result.DeviceDeleted = user.IsIn(settings.DeletedDevices);
                    }
                }
                return Json.Ok(result);
            });

            // A3: current when the version asked about is at least the minimum client version.
            app.MapGet("/api/v1/version/{version:int}", (int version) =>
                Json.Ok(new VersionCheckDto { Success = version >= state.Settings.MinimumClientVersion }));

            // B1: keeps the registration and "sends" a six-digit PIN by printing it to the log.
            app.MapPost("/api/v1/users/register", async (HttpRequest request) =>
            {
                var registration = await Json.ReadAsync<UserRegistrationRequestDto>(request);
                if (registration == null || string.IsNullOrWhiteSpace(registration.PhoneNumber) || string.IsNullOrWhiteSpace(registration.Name))
                    return Json.Error(400, ErrorType.Validation, "name and phone number are required");

                var pending = new Registration
                {
                    Id = Guid.NewGuid().ToString("N"),
                    PhoneNumber = ServerState.Normalize(registration.PhoneNumber),
                    Pin = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"),
                    Request = registration,
                };
                lock (state.Sync)
                {
                    state.Registrations[pending.Id] = pending;
                }
                state.Log("user", $"registration {pending.Id} for {registration.Name}, {registration.PhoneNumber}");
                state.SendPin(registration.PhoneNumber, pending.Pin);
                return Json.Ok(new UserRegistrationResultDto { Success = true, Id = pending.Id });
            });

            // B2: the right PIN for the registration and phone number creates the user, with a GUID
            // id and an ApiKey of 64 random bytes (the app also uses it as its database key).
            app.MapPost("/api/v1/users/validatepin", async (HttpRequest request) =>
            {
                var auth = await Json.ReadAsync<AuthRequestDto>(request);
                Registration pending = null;
                lock (state.Sync)
                {
                    if (auth?.Id != null)
                        state.Registrations.TryGetValue(auth.Id, out pending);
                }
                if (pending == null || pending.PhoneNumber != ServerState.Normalize(auth.PhoneNumber) || pending.Pin != (auth.Pin ?? string.Empty).Trim())
                {
                    state.Log("user", $"wrong PIN for registration {auth?.Id}");
                    return Results.Json(new PinValidationResultDto { Success = false }, Json.Options, statusCode: 400);
                }

                var now = DateTimeOffset.Now;
                var r = pending.Request;
                var user = new UserRecord
                {
                    User = new UserDto
                    {
                        Id = Guid.NewGuid().ToString(),
                        ApiKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64)),
                        Name = r.Name.Trim(),
                        Email = r.Email?.Trim().ToLowerInvariant(),
                        PhoneNumber = pending.PhoneNumber,
                        ReceiptToEmail = r.ReceiptToEmail,
                        AllowPush = r.AllowPush,
                        AllowShowPhoneNumber = r.AllowShowPhoneNumber,
                        IsPhoneNumberValidated = true,
                        UserLanguageCode = r.LanguageCode,
                        CreatedAt = now,
                        UpdatedAt = now,
                    },
                    PushToken = string.IsNullOrEmpty(r.NotificationId) ? null : r.NotificationId,
                };
                lock (state.Sync)
                {
                    state.Registrations.Remove(pending.Id);
                    state.Users[user.User.Id] = user;
                }
                state.Log("user", $"PIN accepted: user {user.User.Id} ({user.User.Name}, {user.User.PhoneNumber})");
                if (user.PushToken != null)
                    state.Log("push", $"push token of {user.User.Id} (with the registration): {user.PushToken}");
                return Json.Ok(new PinValidationResultDto { Success = true, User = user.User });
            });

            // B3: profile update of the signed user; the answer is the stored user (without ApiKey).
            app.MapPut("/api/v1/users/{userId}", async (HttpContext context) =>
            {
                var update = await Json.ReadAsync<UserDto>(context.Request);
                if (update == null)
                    return Json.Error(400, ErrorType.Validation, "user body missing");
                if (string.IsNullOrWhiteSpace(update.Name))
                    return Json.Error(400, ErrorType.Validation, "name is required");

                var user = context.SignedUser();
                UserDto stored;
                lock (state.Sync)
                {
                    var u = user.User;
                    var email = update.Email?.Trim().ToLowerInvariant();
                    if (email != u.Email)
                        u.IsEmailValidated = false;
                    u.Name = update.Name.Trim();
                    u.Email = email;
                    if (!string.IsNullOrWhiteSpace(update.PhoneNumber))
                        u.PhoneNumber = ServerState.Normalize(update.PhoneNumber);
                    u.ReceiptToEmail = update.ReceiptToEmail;
                    u.AllowPush = update.AllowPush;
                    u.AllowShowPhoneNumber = update.AllowShowPhoneNumber;
                    if (!string.IsNullOrWhiteSpace(update.UserLanguageCode))
                        u.UserLanguageCode = update.UserLanguageCode;
                    u.UpdatedAt = DateTimeOffset.Now;
                    stored = WithoutKey(u);
                }
                state.Log("user", $"profile of {user.User.Id} updated: {stored.Name}, {stored.Email}, {stored.PhoneNumber}");
                return Json.Ok(stored);
            });

            // B4: removes the user with their cards and orders; their signature is no longer accepted.
            app.MapDelete("/api/v1/users/{userId}", (HttpContext context) =>
            {
                var user = context.SignedUser();
                lock (state.Sync)
                {
                    state.Users.Remove(user.User.Id);
                    state.PaymentInstruments.RemoveAll(p => p.Instrument.UserId == user.User.Id);
                    foreach (var id in state.Orders.Values.Where(o => o.UserId == user.User.Id).Select(o => o.Order.Id).ToList())
                    {
                        state.Orders.Remove(id);
                    }
                }
                state.Log("user", $"user {user.User.Id} deleted");
                return Results.Ok();
            });

            // B5
            app.MapPut("/api/v1/users/{userId}/language/{languageCode}", (HttpContext context, string languageCode) =>
            {
                if (string.IsNullOrWhiteSpace(languageCode) || languageCode.Length > 3)
                    return Json.Error(400, ErrorType.Validation, "language code expected");
                var user = context.SignedUser();
                lock (state.Sync)
                {
                    user.User.UserLanguageCode = languageCode.ToLowerInvariant();
                    user.User.UpdatedAt = DateTimeOffset.Now;
                }
                state.Log("user", $"language of {user.User.Id} is now {languageCode}");
                return Results.Ok();
            });

            // B6: client/validate stops asking for the terms once they are accepted.
            app.MapPut("/api/v1/users/{userId}/AcceptTermsOfService", (HttpContext context) =>
            {
                var user = context.SignedUser();
                lock (state.Sync)
                {
                    user.TermsAccepted = true;
                }
                state.Log("user", $"user {user.User.Id} accepted the terms of service");
                return Results.Ok();
            });

            // B7: feedback about the app.
            app.MapPost("/api/v1/users/{userId}/feedback", async (HttpContext context) =>
            {
                var feedback = await Json.ReadAsync<FeedbackDto>(context.Request);
                if (feedback == null || string.IsNullOrWhiteSpace(feedback.Comments))
                    return Json.Error(400, ErrorType.Validation, "feedback text is required");
                var user = context.SignedUser();
                state.Log("feedback", string.Format(CultureInfo.InvariantCulture, "app feedback from {0} at {1:0.#####},{2:0.#####}: {3}", user.User.Id, feedback.Latitude, feedback.Longitude, feedback.Comments));
                return Results.Ok();
            });

            // B8: the push token, taken from the path as the app sent it.
            app.MapPut("/api/v1/users/{userId}/notifications/{token}", (HttpContext context, string token) =>
            {
                var user = context.SignedUser();
                lock (state.Sync)
                {
                    user.PushToken = token;
                }
                state.Log("push", $"push token of {user.User.Id}: {token}");
                return Results.Ok();
            });
        }

        private static UserDto WithoutKey(UserDto u)
        {
            return new UserDto
            {
                Id = u.Id,
                Name = u.Name,
                Email = u.Email,
                PhoneNumber = u.PhoneNumber,
                ReceiptToEmail = u.ReceiptToEmail,
                AllowPush = u.AllowPush,
                IsEmailValidated = u.IsEmailValidated,
                IsPhoneNumberValidated = u.IsPhoneNumberValidated,
                UserLanguageCode = u.UserLanguageCode,
                AllowShowPhoneNumber = u.AllowShowPhoneNumber,
                Status = u.Status,
                CreatedAt = u.CreatedAt,
                UpdatedAt = u.UpdatedAt,
            };
        }
    }
}
