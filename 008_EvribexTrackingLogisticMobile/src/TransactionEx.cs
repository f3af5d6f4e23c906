using System;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// This transaction wrapper does two things: it prevents any other <see cref="RealmGate.WriteEx"/>
    /// transaction (possibly coming from another thread) from beginning inside this transaction, and releases
    /// that ability upon committing or rolling back.
    /// </summary>
    /// <remarks>
    /// All of these optimistic concurrency blockers are required by the Realm specification:
    /// https://realm.io/docs/javascript/latest/#threading
    /// When there are two overlapping transactions, we simply cannot resolve some changes.
    /// Realm has enough data to observe if one transaction changes something, and the other one deletes it.
    /// </remarks>
    public class TransactionEx : IDisposable
    {
        /// <summary>
        /// Exposed for callers that need the raw Realm transaction.
        /// </summary>
        public Transaction InnerTransaction { get; }

        /// <summary>
        /// Releases the write semaphore; it must be disposed only after the inner transaction,
        /// which Dispose does.
        /// </summary>
        private readonly IDisposable semHolder;

        internal TransactionEx(Transaction transaction, IDisposable semHolder)
        {
            this.semHolder = semHolder;
            this.InnerTransaction = transaction;
        }

        public void Commit()
        {
            this.InnerTransaction.Commit();
        }

        public void Rollback()
        {
            this.InnerTransaction.Rollback();
        }

        /// <summary>
        /// Disposing without Commit rolls back the Realm transaction; the semaphore is released
        /// either way.
        /// </summary>
        public void Dispose()
        {
            this.InnerTransaction.Dispose();
            this.semHolder.Dispose();
        }
    }
}
