/*
 * Opens and maintains an encrypted Realm database at one storage path by trying key versions in
 * turn until one works. The sync and async open paths share HandleOpenRealmExceptions, which turns
 * key-related failures into a null result so the caller moves on to the next version. When no
 * version works, the file is moved to a timestamped backup path and a fresh database is opened.
 * Subclasses supply the configuration and a post-open step through GetRealmConfiguration and
 * OpeningCeremony. As a hosted service it opens the main-thread instance on start and disposes it
 * on stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Realms;
using Realms.Schema;
using Realms.Exceptions;
using 
    Evribex.Tracking.Logistic.Shared;
using Xamarin.Essentials;
using Serilog;

namespace Evribex.Tracking.Logistic.Mobile;

public abstract partial class BaseRealmGate : IHostedService
{
    protected readonly Microsoft.Extensions.Logging.ILogger logger;
    
    private readonly IDeviceInfo deviceInfo;
    private readonly string realmDBPath;
    /// <summary>
    /// Cached main-thread instance, created on the first read of MainUiRealm.
    /// </summary>
    private Realm mainUiRealm;
    public Realm MainUiRealm
    {
        get
        {
            // The cached instance belongs to the main thread, so a caller on any other thread gets
            // an exception instead of the instance.
            if (!Xamarin.Essentials.MainThread.IsMainThread)
            {
                throw new Exception("Wrong thread access");
            }

            return mainUiRealm ??= GetInstance();
        }
    }

    /// <summary>
    /// Set by the first ShouldCompactOnLaunch call, so only that call can request compaction for
    /// this gate.
    /// </summary>
    private bool checkedCompaction;
    /// <summary>
    /// Shared by all gates: maps a database path to the key version that last opened it, so
    /// GetKeyVersions can try that version first.
    /// </summary>
    private static readonly SortedDictionary<string, int> knownKeyVersions = new ();

    /// <summary>
    /// Builds the configuration for a path and a 64-byte key; it is used both for opening and for
    /// the target of a backup copy.
    /// </summary>
    public abstract RealmConfiguration GetRealmConfiguration(string path, byte[] key);

    /// <summary>
    /// Runs on each freshly opened instance, and its return value is what the open methods hand
    /// back.
    /// </summary>
    protected abstract Realm OpeningCeremony(Realm realm);

    public BaseRealmGate(Microsoft.Extensions.Logging.ILogger logger, IDeviceInfo deviceInfo, string storagePath)
    {
        this.logger = logger;
        this.deviceInfo = deviceInfo;
        this.realmDBPath = storagePath;
    }
    public Realms.Realm GetInstance()
    {
        // GetEncryptionKeyVersion() with no argument returns 2, so this tries version 2 and then
        // 1; a null result means that key was rejected.
        for (int version = GetEncryptionKeyVersion();version != 0; version--)
        {
            Realms.Realm? ret = GetInstance(version);
            if (ret != null)
            {
                return ret;
            }

        }
        logger.LogError("Cannot open Realm database with all keys. Recreate the database.");
        // Every key failed, so the file is moved aside and the next open creates an empty database
        // with version 2.
        ClearRealm();
        return GetInstance(this.GetEncryptionKeyVersion()) ?? throw new Exception("Database cannot be recreated!");
    }

    /// <summary>
    /// Runs one open attempt. A mismatched key, failed decryption or an unencrypted file returns
    /// fallback so the caller tries another version. File-access errors and any other exception are
    /// logged and rethrown.
    /// </summary>
    private async Task<T> HandleOpenRealmExceptions<T>(Func<Task<T>> func, T fallback, int? version)
    {
        try
        {
            return await func();
        }
        catch (RealmMismatchedConfigException ex) when (ex.Message.Contains("already opened with a different encryption key"))
        {
            logger.LogWarning(ex, "A RealmMismatchedConfigException occurred (async). KeyVersion: {version}.", version);
            //the encryption key has been changed since database creation - try to open with other keys
        }
        catch (RealmFileAccessErrorException ex)
        {
            logger.LogWarning(ex, "A RealmFileAccessErrorException occurred (async). KeyVersion: {version}.", version);
            //the file is busy - we are locking it too often; no other key can open it, and it must not be recreated
            throw;
        }
        catch (RealmException ex) when (ex.Message.Contains("Decryption failed"))
        {
            logger.LogError(ex, "Cannot open Realm database Decryption failed (async). KeyVersion: {version}.", version);
        }
        catch (RealmException ex) when (ex.Message.Contains("Attempt to open unencrypted file with encryption key"))
        {
            logger.LogError(ex, "Cannot open Realm database unencrypted file. KeyVersion: {version}.", version);
        }
        catch (Exception ex)
        {
            logger.LogCritical(ex, "A Critical Exception occurred during opening the realm database (async). KeyVersion: {version}.", version);
            throw;
        }

        return fallback;
    }
    /// <summary>
    /// Synchronous open with one key version. The delegate returns an already completed task, so
    /// blocking on GetResult waits on nothing else. The version is recorded in knownKeyVersions
    /// once Realm.GetInstance succeeds.
    /// </summary>
    private Realm? GetInstance(int version, string? dbPath = null)
    {
        dbPath ??= this.realmDBPath;

        return HandleOpenRealmExceptions(() =>
        {
            byte[] key = this.GetEncryptionKey(version);
            Realm realm = Realms.Realm.GetInstance(this.GetRealmConfiguration(dbPath, key));
            knownKeyVersions[dbPath] = version;
            return Task.FromResult(this.OpeningCeremony(realm));
        }, null , version).GetAwaiter().GetResult();
    }
#nullable enable
    private Task<Realm?> GetInstanceAsync(int version, string? dbPath = null)
    {
        dbPath ??= this.realmDBPath;

        return HandleOpenRealmExceptions(async () =>
        {
            byte[] key = this.GetEncryptionKey(version);
            Realm realm = await Realms.Realm.GetInstanceAsync(GetRealmConfiguration(dbPath, key)).UnwrapAggregateExceptions();
            knownKeyVersions[dbPath] = version;
            return OpeningCeremony(realm);
        }, null, version);
    }
#nullable disable
    public async Task<Realm> GetInstanceAsync()
    {
        // Example: if this path last opened with version 1, it tries 1 and then 2; with no record
        // it tries 2 and then 1.
        foreach (var version in GetKeyVersions(realmDBPath))
        {
            var ret = await this.GetInstanceAsync(version);
            if (ret != null)
            {
                return ret;
            }
        }
        logger.LogError("Cannot open Realm database with all keys (async). Recreate the database.");
        ClearRealm();
        // The first version from GetKeyVersions is used: the last known version for this path, or
        // 2 if there is none.
        return await this.GetInstanceAsync(GetKeyVersions(realmDBPath).First()) ?? throw new Exception("Database cannot be recreated! (async)");
    }
    /// <summary>
    /// Opens the copy at dbPath with versions 2 and then 1. Unlike the main database it is never
    /// moved aside, and if both keys fail it throws.
    /// </summary>
    public async Task<Realm> GetBackupInstance(string dbPath)
    {
        int version = this.GetEncryptionKeyVersion();
        while (version != 0)
        {
            Realm ret = await this.GetInstanceAsync(version, dbPath);
            if (ret != null)
            {
                return ret;
            }
            version--;
        }
        throw new Exception("Database backup cannot be opened.");

    }
    /// <summary>
    /// Moving rather than deleting keeps the unreadable file at a timestamped path beside the
    /// original. A RealmTokenGate records the reset in HasTokenBaseBeenRecreated.
    /// </summary>
    private void ClearRealm()
    {
        if (this.realmDBPath != null && this is RealmTokenGate gate)
        {
            gate.HasTokenBaseBeenRecreated = true;
        }

        var destinationFilePath = GetBackupDbPath();
        File.Move(this.realmDBPath, destinationFilePath);
    }

    /// <summary>
    /// Example: 4 MB total with 1 MB used gives 0.25, so compaction is requested. A file of 1024 *
    /// 1024 bytes or less is never compacted.
    /// </summary>
    protected bool ShouldCompactOnLaunch(ulong totalBytes, ulong usedBytes)
    {
        if (checkedCompaction)
        {
            return false;
        }

        const ulong oneMegabyte = 1024 * 1024;
        var compactSize = totalBytes > oneMegabyte;

        // Check how much space is in use -- it should be less than 50% of total database size
        var shouldCompact = compactSize && (usedBytes / (double)totalBytes) < 0.5;

        var dbName = GetType().Name;
        Log.Information("ShouldCompactOnLaunch for db {dbName} totalBytes{totalBytes} usedBytes{usedBytes} => {ret}", dbName, totalBytes, usedBytes, shouldCompact);

        checkedCompaction = true;

        return shouldCompact;
    }

    /// <summary>
    /// Appends an underscore and a 14-digit UTC timestamp to the file name, keeps any extension and
    /// stays in the same directory. For example, main.realm becomes main_ plus the timestamp plus
    /// .realm. Two calls within the same second give the same path.
    /// </summary>
    protected string GetBackupDbPath()
    {
        var destinationFilePath = $"{Path.GetFileNameWithoutExtension(realmDBPath)}_{DateTime.UtcNow:yyyyMMddHHmmss}";

        if (Path.GetExtension(realmDBPath) != string.Empty)
        {
            destinationFilePath += Path.GetExtension(realmDBPath);
        }
        destinationFilePath = Path.Combine(Path.GetDirectoryName(realmDBPath), destinationFilePath);
        return destinationFilePath;
    }

    protected static List<string> GetTypeSchemaName(params Type[] types)
    {
        // Builds the Realm object schema for the type to obtain the name Realm stores it under.
        static string ToObjectSchema(Type t) => new ObjectSchema.Builder(t).Build().Name;

        return types.Select(ToObjectSchema).ToList();

    }

    /// <summary>
    /// Writes a copy of the main-thread instance to dbPath, or to a new backup path, encrypted with
    /// the version 2 key. It reads MainUiRealm, so it must run on the main thread. Any failure,
    /// including a wrong-thread call, is logged and not thrown.
    /// </summary>
    public void BackupRealmDatabaseFile(string dbPath = null)
    {
        try
        {
            // Nothing to copy when the main file has not been created yet.
            if (!File.Exists(this.realmDBPath))
            {
                return;
            }
            dbPath ??= GetBackupDbPath();

            int version = this.GetEncryptionKeyVersion();
            var key = this.GetEncryptionKey(version);
            var config = this.GetRealmConfiguration(dbPath, key);
            MainUiRealm.WriteCopy(config);
            
            this.logger.LogInformation($"BaseRealmGate:CreateDatabaseBackup Created a backup of the Database on the Device :: Original database: \"{this.realmDBPath}\" => Copied to \"{dbPath}\"...");
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "BaseRealmGate:CreateDatabaseBackup");
        }
    }

    /// <summary>
    /// The database opens through MainUiRealm, so the host must call this on the main thread or it
    /// throws.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        // create database when starting a service
        _ = this.MainUiRealm;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Goes through MainUiRealm's main-thread check as well, and opens the instance first if it
        // was never read.
        this.MainUiRealm.Dispose();
        return Task.CompletedTask;
    }

    public static byte[] GetEncryptionKey(IDeviceInfo deviceInfo)
    {
        return GetEncryptionKey(deviceInfo.GetDeviceId(), deviceInfo.GetDeviceType());
    }

    /// <summary>
    /// Derives the version 1 key from the device id and type with PBKDF2 over 17 iterations, giving
    /// 64 bytes. The same device always yields the same key.
    /// </summary>
    public static byte[] GetEncryptionKey(string deviceId, string deviceType)
    {
        var bytes = Encoding.UTF8.GetBytes($"Briveria|{deviceId}|{deviceType}");
        var saltBytes = Encoding.UTF8.GetBytes(salt);
        return new Rfc2898DeriveBytes(bytes, saltBytes, 17).GetBytes(64);
    }

    /// <summary>
    /// Derived once from the static key and salt and then reused from keyV2, so every read returns
    /// the same array instance; GetEncryptionKeyVersion's reference check depends on that.
    /// </summary>
    public static byte[] EncryptionKeyV2
    {
        get
        {
            if (keyV2 != null)
            {
                return keyV2;
            }

            var bytes = Encoding.UTF8.GetBytes(key);
            var saltBytes = Encoding.UTF8.GetBytes(salt);
            return keyV2 = new Rfc2898DeriveBytes(bytes, saltBytes, 17).GetBytes(64);
        }
    }
    private static byte[] keyV2;
    
    
    private static readonly string salt = "";
    private static readonly string key = "<ENCRYPTION_KEY>";

    /// <summary>
    /// Version 1 selects the device-derived key; 2, the default 0 and any other value select the
    /// version 2 key.
    /// </summary>
    protected byte[] GetEncryptionKey(int version = 0)
    {
        switch (version)
        {
            case 1:
                return GetEncryptionKey(this.deviceInfo);
            case 2:
                return EncryptionKeyV2 ;
            default:
                return EncryptionKeyV2;
        }
    }
    /// <summary>
    /// Yields exactly two versions. A version known for the main path comes first, followed by the
    /// other one (3 - 1 = 2, 3 - 2 = 1); with no record it yields 2 and then 1.
    /// </summary>
    private IEnumerable<int> GetKeyVersions(string dbPath)
    {
        if (knownKeyVersions.TryGetValue(this.realmDBPath, out var version))
        {
            yield return version;
            yield return 3 - version;
        }
        else
        {
            yield return 2;
            yield return 1;
        }
    }


    /// <summary>
    /// Without a configuration it reports version 2. Otherwise it matches the configuration's key
    /// against the version 2 key by reference or content, then against the device key, and throws
    /// when neither matches.
    /// </summary>
    protected int GetEncryptionKeyVersion(RealmConfiguration? conf = null)
    {
        if (conf == null)
        {
            return 2;
        }
        if (conf.EncryptionKey == EncryptionKeyV2 || EncryptionKeyV2.SequenceEqual(conf.EncryptionKey))
        {
            return 2;
        }
        if (this.deviceInfo != null && GetEncryptionKey(this.deviceInfo).SequenceEqual(conf.EncryptionKey))
        {
            return 1;
        }

        throw new InvalidOperationException();
    }

}
