/*
 * Stores the signed-in user's profile in an encrypted Realm database and converts between
 * UserRealm records and the User model. The encryption key comes from the base64 password held in
 * the secure auth store. Init copies that key onto the shared configuration before the database is
 * opened, which is why the constructor runs it. Reads first check that a login exists and return
 * null otherwise. Each access to RealmInstance opens the database from that configuration, and
 * DeleteUser empties and removes the file.
 */
using Realms;
using Realms.Exceptions;
using System;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public class UserLocalStore : IUserLocalStore
    {
        private readonly ISecureAuthStore secureAuthStore;

        /// <summary>
        /// If the file can't be accessed, the database file is deleted and reopened empty, so
        /// stored data is lost instead of the open failing.
        /// </summary>
        public Realm RealmInstance
        {
            get
            {
                try
                {
                    return global::Realms.Realm.GetInstance(this.config);
                }
                catch (RealmFileAccessErrorException)
                {
                    Realm.DeleteRealm(this.config);
                    return global::Realms.Realm.GetInstance(this.config);
                }
            }
        }

        RealmConfiguration config { get; }

        public UserLocalStore(ISecureAuthStore secureAuthStore,
            RealmConfiguration config)
        {
            this.secureAuthStore = secureAuthStore;
            this.config = config;
            Init();
        }

        public void Init()
        {
            // With no stored login there is no key, and the configuration is left without
            // encryption.
            if (!secureAuthStore.LoginExists(App.AppName))
                return;
            // The stored password is base64-decoded into the raw key bytes that Realm uses to
            // encrypt the file.
            byte[] key = Convert.FromBase64String(this.secureAuthStore.GetPassword(App.AppName));
            this.config.EncryptionKey = key;
        }

        public UserRealm GetUserRealm()
        {
            if (!secureAuthStore.LoginExists(App.AppName))
                return null;

            // The user's Id is kept as the login's user name and used as the primary key for the
            // lookup.
            var userId = secureAuthStore.GetUserName(App.AppName);
            UserRealm userRealm;
            try
            {
                // A RealmException while opening or searching is treated as no user.
                userRealm = RealmInstance.Find<UserRealm>(userId);
            }
            catch (RealmException)
            {
                return null;
            }

            return userRealm;
        }

        public User GetUser()
        {
            if (!secureAuthStore.LoginExists(App.AppName))
                return null;

            var userRealm = GetUserRealm();
            if (userRealm == null)
                return null;

            // Copies each field into a detached User. The default instrument is converted when
            // present, Status is cast from its stored int, and timestamps are taken as UTC.
            return new User()
            {
                Id = userRealm.Id,
                Name = userRealm.Name,
                Email = userRealm.Email,
                PhoneNumber = userRealm.PhoneNumber,
                ReceiptToEmail = userRealm.ReceiptToEmail,
                AllowPush = userRealm.AllowPush,
                IsEmailValidated = userRealm.IsEmailValidated,
                IsPhoneNumberValidated = userRealm.IsPhoneNumberValidated,
                UserLanguageCode = userRealm.UserLanguageCode,
                AllowShowPhoneNumber = userRealm.AllowShowPhoneNumber,
                DefaultPaymentInstrument = userRealm.DefaultPaymentInstrument?.ToPaymentInstrument(),
                Status = (UserStatus)userRealm.Status,
                UpdatedAt = userRealm.UpdatedAt.UtcDateTime,
                CreatedAt = userRealm.CreatedAt.UtcDateTime,
            };
        }

        public void InsertUser(User user)
        {
            using (var trans = RealmInstance.BeginWrite())
            {
                var userRealm = new UserRealm()
                {
                    Id = user.Id,
                    Name = user.Name,
                    Email = user.Email,
                    PhoneNumber = user.PhoneNumber,
                    ReceiptToEmail = user.ReceiptToEmail,
                    AllowPush = user.AllowPush,
                    IsEmailValidated = user.IsEmailValidated,
                    IsPhoneNumberValidated = user.IsPhoneNumberValidated,
                    UserLanguageCode = user.UserLanguageCode,
                    AllowShowPhoneNumber = user.AllowShowPhoneNumber,
                    DefaultPaymentInstrument = user.DefaultPaymentInstrument?.ToRealm(RealmInstance),
                    Status = (int)user.Status,
                    UpdatedAt = user.UpdatedAt,
                    CreatedAt = user.CreatedAt
                };

                // Passing false for update makes Realm throw if a user with this primary key
                // already exists, so this is for first insertion; UpdateUser changes an existing
                // record.
                this.RealmInstance.Add(userRealm, false);
                trans.Commit();
            }

        }

        public void UpdateUser(User user)
        {
            var userId = user.Id;
            // The record is found by Id before the write begins; its properties may only be set
            // inside the transaction.
            var userRealm = this.RealmInstance.Find<UserRealm>(userId);

            using (var trans = this.RealmInstance.BeginWrite())
            {
                userRealm.Name = user.Name;
                userRealm.Email = user.Email;
                userRealm.PhoneNumber = user.PhoneNumber;
                userRealm.ReceiptToEmail = user.ReceiptToEmail;
                userRealm.AllowPush = user.AllowPush;
                userRealm.IsEmailValidated = user.IsEmailValidated;
                userRealm.IsPhoneNumberValidated = user.IsPhoneNumberValidated;
                userRealm.UserLanguageCode = user.UserLanguageCode;
                userRealm.AllowShowPhoneNumber = user.AllowShowPhoneNumber;
                // The default instrument is linked to the stored PaymentInstrumentRealm with the
                // same Id, so that record must already be in the database or the link becomes
                // null. CreatedAt is left unchanged.
                userRealm.DefaultPaymentInstrument = user.DefaultPaymentInstrument == null ? null : this.RealmInstance.Find<PaymentInstrumentRealm>(user.DefaultPaymentInstrument.Id);
                userRealm.Status = (int)user.Status;
                userRealm.UpdatedAt = user.UpdatedAt;

                trans.Commit();
            }
        }

        public void UpdateDefaultPaymentinstrument(string userId, PaymentInstrument pi)
        {
            var userRealm = this.RealmInstance.Find<UserRealm>(userId);

            using (var trans = this.RealmInstance.BeginWrite())
            {
                // Links the stored instrument that has pi's Id and stamps the change with the
                // current UTC time.
                userRealm.DefaultPaymentInstrument = this.RealmInstance.Find<PaymentInstrumentRealm>(pi.Id);
                userRealm.UpdatedAt = DateTimeOffset.UtcNow;
                trans.Commit();
            }
        }

        public void DeleteUser()
        {
            // One instance for the wipe, so the one disposed is the one that was opened.
            var realm = RealmInstance;
            if (realm != null && !realm.IsClosed)
            {
                // All objects are removed in a write transaction before the instance is disposed
                // and the file itself deleted.
                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll();
                    trans.Commit();
                }

                realm.Dispose();
            }

            // Failures while deleting the file are ignored, so DeleteUser doesn't throw here even
            // if the file stays on disk.
            try
            {
                Realm.DeleteRealm(this.config);
            }
            catch (Exception)
            {
            }
        }
    }
}
