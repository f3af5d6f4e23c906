/*
 * Extension methods that make each write on a Realm first take a holder from RealmGate.WriteEx for
 * that realm. WriteEx and WriteAsyncEx dispose the holder in finally, even when the action throws.
 * The Begin variants pass the holder to TransactionEx together with the new transaction.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using Realms.Schema;
using Evribex.Tracking.Logistic.Shared;

namespace Evribex.Tracking.Logistic.Mobile;

public static class RealmExclusiveWriteExtensions
{
    public static TransactionEx BeginWriteEx(this Realms.Realm realm)
    {

        // The blocking Take comes before BeginWrite, so the transaction starts only after the
        // holder is granted.
        var s = RealmGate.WriteEx[realm].Take();
        return new TransactionEx(realm.BeginWrite(), s);
    }

    public static async Task<TransactionEx> BeginWriteExAsync(this Realms.Realm realm)
    {
        var s = await RealmGate.WriteEx[realm].TakeAsync();
        return new TransactionEx(realm.BeginWrite(), s);
    }

    public static async Task WriteEx(this Realms.Realm realm, Action action)
    {
        IDisposable semHolder = await RealmGate.WriteEx[realm].TakeAsync();
        try
        {
            realm.Write(action);
        }
        finally
        {
            semHolder?.Dispose();
        }
    }

    public static async Task WriteAsyncEx(this Realms.Realm realm, Action action)
    {
        IDisposable semHolder = await RealmGate.WriteEx[realm].TakeAsync();
        try
        {
            await realm.WriteAsync(action);
        }
        finally
        {
            semHolder?.Dispose();
        }
    }
}
