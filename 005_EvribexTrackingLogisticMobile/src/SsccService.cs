using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Transmissions;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// An SSCC of the device's reserved range, kept for a label until it is consumed (printed) or released.
    /// </summary>
    public interface ISscc : IDisposable
    {
        string Code { get; }

        string HumanCode { get; }

        /// <summary>
        /// The code was printed: it leaves the range.
        /// </summary>
        Task Consume();

        /// <summary>
        /// The code was not used: it goes back to the range.
        /// </summary>
        void Release();
    }

    /// <summary>
    /// The device's range of SSCC codes (received from the server) and the server's knowledge of pallet content.
    /// </summary>
    public class SsccService
    {
        private readonly IFacadeService facade;
        private readonly RealmGate realmGate;
        private readonly IFormsInteractionService formsInteractionService;
        private readonly ILogger<SsccService> logger;

        public SsccService(IFacadeService facade, RealmGate realmGate, IFormsInteractionService formsInteractionService, ILogger<SsccService> logger)
        {
            this.facade = facade;
            this.realmGate = realmGate;
            this.formsInteractionService = formsInteractionService;
            this.logger = logger;
        }

        /// <summary>
        /// A pallet code (SSCC) is a valid container only when scanning in pallet mode; other codes always are.
        /// </summary>
        public bool ValidateAggregationCodes(ResolverSettings settings, ResolverResult result) =>
            result.ItemType is not (ItemType.Sscc or ItemType.JalvevoPallet or ItemType.JalvevoCodePallet)
            || settings.AggregationScanMode == ResolverSettings.AggregationScanModes.PalletMode;

        public Task<AggregationContentResponse> ResolveSscc(string sscc) => facade.ResolveSscc(sscc);

        public int GetRemainingCodes()
        {
            using var realm = realmGate.GetInstance();
            return realm.All<RSsccCode>().Count(c => !c.Reserved);
        }

        /// <summary>
        /// Reserves up to count free codes of the range.
        /// </summary>
        public async Task<ISscc[]> GetReservedSsccCodes(int count)
        {
            using var realm = await realmGate.GetInstanceAsync();
            List<string> Reserve()
            {
                var free = realm.All<RSsccCode>().Where(c => !c.Reserved).OrderBy(c => c.Code).Take(count).ToList();
                foreach (var code in free)
                {
                    code.Reserved = true;
                    code.ReservedDate = DateTimeOffset.UtcNow;
                }
                return free.Select(c => c.Code).ToList();
            }
            var codes = new List<string>();
            await Write(realm, () => codes = Reserve());
            return codes.Select(code => (ISscc)new ReservedSscc(realmGate, code)).ToArray();
        }

        /// <summary>
        /// Asks the server for count more codes; a refusal is shown to the user.
        /// </summary>
        public async Task<bool> RequestSsccCodesForUi(int count)
        {
            try
            {
                var response = await facade.GetSsccCodes(count);
                var error = response.CheckLabelPrintingStatus(false);
                if (!string.IsNullOrEmpty(error))
                {
                    formsInteractionService.MessageBox(Properties.Resources.MessageBox_WarningTitle, error, Properties.Resources.Button_Close);
                    return false;
                }

                using var realm = await realmGate.GetInstanceAsync();
                await Write(realm, () =>
                {
                    foreach (var code in response.Codes)
                        realm.Add(new RSsccCode { Code = code.Code, HumanCode = code.HumanCode }, update: true);
                });
                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e, "SsccService:RequestSsccCodesForUi");
                formsInteractionService.MessageBox(Properties.Resources.MessageBox_WarningTitle, e.Message, Properties.Resources.Button_Close);
                return false;
            }
        }

        /// <summary>
        /// A write of the SSCC codes; inside an operation's write (label printing) it joins it.
        /// </summary>
        private static async Task Write(Realms.Realm realm, Action action)
        {
            if (realm.IsInTransaction)
                action();
            else
                await realm.WriteAsync(action);
        }

        private sealed class ReservedSscc : ISscc
        {
            private readonly RealmGate realmGate;
            private bool done;

            public ReservedSscc(RealmGate realmGate, string code)
            {
                this.realmGate = realmGate;
                Code = code;
                using var realm = realmGate.GetInstance();
                HumanCode = realm.Find<RSsccCode>(code)?.HumanCode;
            }

            public string Code { get; }

            public string HumanCode { get; }

            public async Task Consume()
            {
                using var realm = await realmGate.GetInstanceAsync();
                await Write(realm, () =>
                {
                    if (realm.Find<RSsccCode>(Code) is { } code) realm.Remove(code);
                });
                done = true;
            }

            public void Release()
            {
                using var realm = realmGate.GetInstance();
                Write(realm, () =>
                {
                    if (realm.Find<RSsccCode>(Code) is { } code) code.Reserved = false;
                }).GetAwaiter().GetResult();
                done = true;
            }

            public void Dispose()
            {
                if (!done) Release();
            }
        }
    }
}
