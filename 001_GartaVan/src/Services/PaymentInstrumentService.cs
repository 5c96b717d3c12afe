/*
 * Keeps the device's payment instruments in step with the server: reads come only from the local
 * store, while registration, deletion and validation go through the server API first. Server
 * responses arrive as DTOs, which the mapper copies into new PaymentInstrument objects before they
 * are upserted locally through InsertOrReplace. The server-facing methods that return ErrorModel
 * use null for success, so callers test for null rather than for a flag. Local writes follow the
 * server only after the server call has succeeded, so a failed call leaves the local store as it
 * was.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services
{
    public class PaymentInstrumentService : IPaymentInstrumentService
    {
        private readonly IPaymentInstrumentLocalStore paymentInstrumentLocalStore;
        private readonly IPaymentInstrumentServerApi paymentInstrumentServerApi;
        private readonly AutoMapper.IMapper mapper;

        public PaymentInstrumentService(IPaymentInstrumentLocalStore paymentInstrumentLocalStore, IPaymentInstrumentServerApi paymentInstrumentServerApi, IMapper mapper)
        {
            this.paymentInstrumentLocalStore = paymentInstrumentLocalStore;
            this.paymentInstrumentServerApi = paymentInstrumentServerApi;
            this.mapper = mapper;
        }

        public IEnumerable<PaymentInstrumentRealm> GetAllAsRealms()
        {
            return paymentInstrumentLocalStore.GetAllAsRealms();
        }

        public IEnumerable<PaymentInstrument> GetAll()
        {
            return paymentInstrumentLocalStore.GetAll();
        }

        public PaymentInstrument Get(string id)
        {
            return paymentInstrumentLocalStore.Get(id);
        }

        public PaymentInstrumentRealm GetAsRealm(string id)
        {
            return paymentInstrumentLocalStore.GetAsRealm(id);
        }

        /// <summary>
        /// Each item goes through the single-item upsert in turn, so a lazily mapped sequence is
        /// enumerated, and its mapping run, once here.
        /// </summary>
        public void InsertOrReplace(IEnumerable<PaymentInstrument> paymentInstruments)
        {
            foreach (var pi in paymentInstruments)
                InsertOrReplace(pi);
        }

        /// <summary>
        /// Upsert by Id: the existence check reads the local store, so an instrument already stored
        /// is updated and a new one is inserted.
        /// </summary>
        public void InsertOrReplace(PaymentInstrument paymentInstrument)
        {
            var exist = Get(paymentInstrument.Id);

            if (exist != null)
                Update(paymentInstrument);
            else
                Insert(paymentInstrument);
        }

        public void Insert(PaymentInstrument paymentInstrument)
        {
            paymentInstrumentLocalStore.Insert(paymentInstrument);
        }

        public void Update(PaymentInstrument paymentInstrument)
        {
            paymentInstrumentLocalStore.Update(paymentInstrument);
        }

        /// <summary>
        /// Deletes on behalf of the signed-in user held in App.User, so a user must be logged in.
        /// </summary>
        public async Task<ErrorModel> Delete(PaymentInstrument pi)
        {
            return await Delete(App.User.Id, pi.Id);
        }

        /// <summary>
        /// Server first: a non-null ErrorModel from the API is handed back unchanged and the local
        /// copy is kept. Only a null reply, meaning success, removes the local record, and null is
        /// then returned.
        /// </summary>
        public async Task<ErrorModel> Delete(string userId, string id)
        {
            var resp = await paymentInstrumentServerApi.DeleteServerPaymentInstrument(userId, id);

            if (resp != null)
                return resp;

            paymentInstrumentLocalStore.Delete(id);
            return null;
        }

        public async Task<ErrorModel> RegisterPrePaymentCard(User user, string cardNumber, string validity)
        {
            var resp = await paymentInstrumentServerApi.RegisterTaxiCard(user, cardNumber, validity);
            // Success needs all three conditions: a response, no error in it, and at least one
            // instrument. Each DTO is then mapped into a fresh PaymentInstrument and upserted.
            if (resp != null && resp.ErrorModel == null && resp.PaymentInstruments.Any())
            {
                InsertOrReplace(resp.PaymentInstruments.Select(pidto =>
                {
                    var mappedpi = new PaymentInstrument();
                    mapper.Map(pidto, mappedpi);
                    return mappedpi;
                }));
                return null;
            }
            // Reached when the response is null as well as on error, and on a successful but empty
            // card list, in which case the returned ErrorModel may be null. A null response, from a
            // failed call, gives an Exception error.
            return resp == null ? new ErrorModel { ErrorType = ErrorType.Exception } : resp.ErrorModel;
        }

        public async Task<IEnumerable<PaymentInstrumentValidationResultWithErrorDTO>> GetTaxiCardStatusesAsync() {
            return await paymentInstrumentServerApi.CheckTaxiCardsAsync(App.User.Id);
        }

        public async Task<ErrorModel> RegisterTaxiCard(User user, string cardNumber, string validity)
        {
            var resp = await paymentInstrumentServerApi.RegisterTaxiCard(user, cardNumber, validity);
            // Same success rule as above: the response must be present and error-free and hold at
            // least one instrument.
            if (resp != null && resp.ErrorModel == null && resp.PaymentInstruments.Any())
            {
                InsertOrReplace(resp.PaymentInstruments.Select(pidto =>
                {
                    var mappedpi = new PaymentInstrument();
                    mapper.Map(pidto, mappedpi);
                    return mappedpi;
                }));
                return null;
            }
            return resp == null ? new ErrorModel { ErrorType = ErrorType.Exception } : resp.ErrorModel;
        }

        public async Task<ErrorModel> RegisterAppPaymentCard(User user, string requestId, string paymentInstrumentId, string type)
        {
            var resp = await paymentInstrumentServerApi.RegisterAppPaymentCard(user, requestId, paymentInstrumentId);

            if (resp != null && resp.ErrorModel == null && resp.PaymentInstruments.Any())
            {

                // The type string is written onto each DTO's Name before mapping, so the stored
                // instrument carries the caller's type as its name. The type is not passed to the
                // server call.
                foreach (var pi in resp.PaymentInstruments)
                {
                    pi.Name = type;
                    var paymentInstrument = new PaymentInstrument();
                    mapper.Map(pi, paymentInstrument);
                    InsertOrReplace(paymentInstrument);
                }
                return null;
            }
            return resp == null ? new ErrorModel { ErrorType = ErrorType.Exception } : resp.ErrorModel;

        }

        /// <summary>
        /// Builds a local-only pay-at-taxi entry with the fixed Id "0", an expiry 5000 days ahead
        /// (about 13.7 years) and InUse status. It is stored with Insert rather than
        /// InsertOrReplace.
        /// </summary>
        public PaymentInstrument CreatePayAtTaxiPaymentInstrument(string userId)
        {
            var paymentInstrument = new PaymentInstrument()
            {
                Id = "0",
                UserId = userId,
                Name = L10n.Localize("PayAtTaxi"),
                Detail = "",
                Issuer = "PayAtTaxi",
                IssuerCountry = "",
                ExpireDate = "12/99",
                ExpireDateTime = System.DateTimeOffset.UtcNow + System.TimeSpan.FromDays(5000),
                Status = PaymentInstrumentStatus.InUse,
                Type = PaymentType.PayInTaxi,
                UpdatedAt = System.DateTime.UtcNow,
                CreatedAt = System.DateTime.UtcNow
            };
            Insert(paymentInstrument);
            return paymentInstrument;
        }

        public async Task<PaymentInstrumentValidationResultWithError> ValidatePaymentInstrument(string userId, string paymentInstrumentId)
        {
            var dto = await paymentInstrumentServerApi.ValidatePaymentInstrument(userId, paymentInstrumentId);
            var pivrwe = new PaymentInstrumentValidationResultWithError();
            // The server DTO is copied by the mapper into a new result object, which is returned
            // as mapped.
            mapper.Map(dto, pivrwe);
            return pivrwe;
        }

        public async Task<IEnumerable<PaymentInstrument>> GetServerTaxicards(string userId)
        {
            var ccs = await paymentInstrumentServerApi.GetServerTaxicards(userId);
            // A null reply becomes an empty list, so callers can enumerate the result directly.
            if (ccs == null)
                return new List<PaymentInstrument>();
            // Select is lazy: the mapping and the CustomIcon stamp run when the caller enumerates,
            // and each enumeration builds new PaymentInstrument objects.
            return ccs.Select(pidto =>
            {
                var mappedpi = new PaymentInstrument();
                mapper.Map(pidto, mappedpi);
                mappedpi.CustomIcon = "payattaxi.png";
                return mappedpi;
            });
        }

        public async Task<IEnumerable<PaymentInstrument>> GetServerPaymentInstruments(string userId)
        {
            var ccs = await paymentInstrumentServerApi.GetServerPaymentInstruments(userId);
            // Mapped lazily as in GetServerTaxicards, but without the custom icon.
            return ccs.Select(pidto =>
            {
                var mappedpi = new PaymentInstrument();
                mapper.Map(pidto, mappedpi);
                return mappedpi;
            });
        }
    }
}
