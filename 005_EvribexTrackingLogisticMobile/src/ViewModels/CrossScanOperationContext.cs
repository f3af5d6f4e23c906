/*
 * Holds the state of one scanning operation: the current parent unit, items still to scan, the
 * product selection, scanner settings and a callback string, plus a Realm instance taken from the
 * given RealmGate for the context's lifetime. Callers bracket writes with BeginTransaction and
 * then CommitTransaction or RollbackTransaction on that same Realm. ClearContext resets the
 * operation state to defaults but keeps the Realm open, and only Dispose closes it.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Realms;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile.ViewModels
{
    public class CrossScanOperationContext : System.IDisposable
    {
        protected Transaction transaction;
        public CurrentParentContext CurrentParent { get; private set; } = new CurrentParentContext();
        public List<string> UnScanStockItemCodes { get; set; } = new List<string>();
        public string ProductSelectionGtin { get; set; } = string.Empty;
        public string ProductSelectionCode { get; set; } = string.Empty;
        public string AppLinkCallback { get; set; } = string.Empty;
        public CrossScanOperationContext(RealmGate realm)
        {
            Realm = realm.GetInstance();
        }
        public Realm Realm { get; private set; }

        /// <summary>
        /// Opens a write only when the Realm has none open; otherwise it does nothing and the
        /// stored transaction is left as it was.
        /// </summary>
        public void BeginTransaction()
        {
            if (!Realm.IsInTransaction)
            {
                transaction = Realm.BeginWrite();
            }
        }
        /// <summary>
        /// Commits through the stored transaction, and only while the Realm reports an open write;
        /// otherwise nothing happens.
        /// </summary>
        public void CommitTransaction()
        {
            if (Realm.IsInTransaction)
            {
                transaction?.Commit();
            }
        }
        /// <summary>
        /// Needs both a stored transaction and an open write, then rolls back and disposes it.
        /// </summary>
        public void RollbackTransaction()
        {
            if (transaction != null && Realm.IsInTransaction)
            {
                transaction?.Rollback();
                transaction?.Dispose();
            }
        }
        public bool? Enable1DSymbology { get; set; }
        public ScannerType? ScanOperationScannerDecoder { get; set; }
        public HDispatchInfo RedrediDispatchInfo { get; set; }
        public RItem ProductSelectionItemCode { get; set; }
        public void ClearContext()
        {
            CurrentParent = new CurrentParentContext();
            Enable1DSymbology = null;
            ScanOperationScannerDecoder = null;
            RedrediDispatchInfo = null;
            UnScanStockItemCodes = new List<string>();
            ProductSelectionItemCode = null;
            ProductSelectionGtin = string.Empty;
            ProductSelectionCode = string.Empty;
            AppLinkCallback = string.Empty;
        }
        /// <summary>
        /// Clears the state before disposing the Realm, so the Realm must not be used after this.
        /// </summary>
        public virtual void Dispose()
        {
            ClearContext();
            Realm.Dispose();
        }
    }
}
