/*
 * Copies data from the legacy SQLite database into a Realm when the legacy file is still on the
 * device. UpgradeLocalStorage gets a fresh LocalStorageManager from the factory and opens the
 * legacy storage. It then copies the device, the application data and the notifications, in that
 * order, before patching document numbers in the legacy storage. Every copy calls realm.Add
 * directly, so the caller must already hold a Realm write transaction around UpgradeLocalStorage.
 */
using System;
using System.Linq;
using AutoMapper;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Repository.Transmission.Messages;
using Microsoft.Extensions.Logging;
using Realms;
using Serilog;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
	internal class UpgradeToRealm
	{
		[Obsolete] private readonly Func<LocalStorageManager> lsmFactory;
		private readonly ILogger<UpgradeToRealm> logger;

		public UpgradeToRealm(Func<LocalStorageManager> lsmFactory, ILogger<UpgradeToRealm> logger)
		{
			this.lsmFactory = lsmFactory;
			this.logger = logger;
		}

		
		[Obsolete]
		public void UpgradeLocalStorage(Realm realm)
		{
			logger.LogInformation("InitialImport");
			// Get old data
			var localDatabaseManager = lsmFactory();
			// Without a legacy file the method returns before touching the Realm, so calling it on
			// a fresh install does nothing.
			if (!localDatabaseManager.IsLegacyDatabasePresentOnDevice) return;
			localDatabaseManager.InstantiateDatabase();
			// InstantiateDatabase either sets LocalStorage or throws, so a null here would mean
			// the manager did not keep that contract.
			var localStorage = localDatabaseManager.LocalStorage ?? throw new InvalidProgramException();
			// Old device
			MigrateOldDevice(realm, localStorage);
			MigrateApplicationData(realm, localStorage);
			MigrateNotifications(realm, localStorage);
			PatchDocumentNumber(localStorage);
		}

		[Obsolete]
		private void MigrateOldDevice(Realm realm, LocalStorage localStorage)
		{
			var oldDevice = localStorage.FindDevice();

			// An Id of 0 means no device was enrolled; the tracking location, features, settings
			// and roles are then skipped too, because they are attached only to the device record.
			if (oldDevice.Id == 0) return;

			// Key is fixed at 1 so the device is a single record, and the last synchronization
			// date is set ten days back instead of being copied.
			var rDevice = new RDevice
			              {
				              Key = 1,
				              Id = oldDevice.Id,
				              Code = oldDevice.Code,
				              ActivationDate = oldDevice.ActivationDate,
				              ActiveTransportId = oldDevice.ActiveTransportId,
				              LastSynchronizationDate = DateTimeOffset.UtcNow.AddDays(-10)
			              };
			var bizEntity = localStorage.FindTrackingLocation(true);
			// A missing location, or one with Id 0, leaves TrackingLocation unset; a null property
			// list adds no properties.
			if (bizEntity != null && bizEntity.Id != 0)
			{
				var trackingLocation = rDevice.TrackingLocation = new RBusinessEntity
				{
					Id = bizEntity.Id,
					Code = bizEntity.Code,
					BusinessEntityTypeId = bizEntity.BusinessEntityTypeId,
					Flags = bizEntity.Flags,
					Gln = bizEntity.Gln,
					Address1 = bizEntity.Address1,
					Address2 = bizEntity.Address2,
					Zip = bizEntity.Zip,
					City = bizEntity.City,
					IsDeleted = bizEntity.IsDeleted,
					LastUpdateDate = bizEntity.LastUpdateDate,
					IsoCountryCode = bizEntity.IsoCountryCode,
					IsActive = bizEntity.IsActive,
					Tags = bizEntity.Tags,
					SystemCode = bizEntity.SystemCode
				};
				foreach (var prop in bizEntity.BusinessEntityProperties.EmptyIfNull())
				{
					trackingLocation.Properties.Add(new RProperty
					{
						Name = prop.Name,
						Value = prop.Value,
					});
				}
			}

			// add device features
			foreach (var feature in localStorage.FindFeatures())
			{
				rDevice.Features.Add(new RFeature {FeatureName = feature.FeatureName});
			}

			// add device settings
			var settings = localStorage.GetDeviceSettings();
			foreach (var setting in settings)
			{
				rDevice.DeviceSettings.Add(new RDeviceSetting { Name = setting.Key, Value = setting.Value});
			}

			// add roles
			var roles = localStorage.FindRoles();
			foreach (var role in roles)
			{
				rDevice.Roles.Add(new RRole {Id = role.Id, Name = role.Name});
			}

			// With update set to true, an existing Realm object with the same primary key is
			// overwritten rather than causing an error.
			realm.Add(rDevice, true);
		}

		[Obsolete]
		private void MigrateApplicationData(Realm realm, LocalStorage localStorage)
		{
			var applicationData = localStorage.FindAllApplicationData();
			foreach (var data in applicationData)
			{
				// Keys are lower-cased with the invariant culture, and these entries are marked
				// KeepOnUnregister false, unlike the label settings below.
				realm.Add(new RApplicationData
				          {
					          Key = data.Key.ToLowerInvariant(), Value = data.Value, KeepOnUnregister = false
				          });
			}
			
			//legacy settings migration
			try
			{
				// Six legacy label settings are copied as application data. Each one is written
				// only when its value is not the empty string, and with update true, so an
				// existing entry with the same primary key is replaced.
				var settings = DependencyService.Resolve<IAppSettingsManager>();
				var parentTemplate = settings.Value("LabelParentTemplate");
				if (parentTemplate != string.Empty)
				{
					realm.Add(new RApplicationData
					{
						Key = "template.parenttemplate".ToLower(), Value = parentTemplate, KeepOnUnregister = true
					}, true);
				}
				
				var caseTemplate = settings.Value("LabelCaseTemplate");
				if (caseTemplate != string.Empty)
				{
					realm.Add(new RApplicationData
					{
						Key = "template.casetemplate", Value = caseTemplate, KeepOnUnregister = true
					}, true);
				}
				
				var cartonTemplate = settings.Value("LabelCartonTemplate");
				if (cartonTemplate != string.Empty)
				{
					realm.Add(new RApplicationData
					{
						Key = "template.cartontemplate", Value = cartonTemplate, KeepOnUnregister = true
					}, true);
				}
				
				var palletTemplate = settings.Value("LabelPalletTemplate");
				if (palletTemplate != string.Empty)
				{
					realm.Add(new RApplicationData
					{
						Key = "template.pallettemplate", Value = palletTemplate, KeepOnUnregister = true
					}, true);
				}
				
				var ssccTemplate = settings.Value("LabelSSCCTemplate");
				if (ssccTemplate != string.Empty)
				{
					realm.Add(new RApplicationData
					{
						Key = "template.sscctemplate", Value = ssccTemplate, KeepOnUnregister = true
					}, true);
				}
						
				var numberCopies = settings.Value("LabelNumberCopies");
				if (numberCopies != string.Empty)
				{
					realm.Add(new RApplicationData
					{
						Key = "template.labelnumbercopies", Value = numberCopies, KeepOnUnregister = true
					}, true);
				}
			}
			catch (Exception e)
			{
				// A failure is logged and swallowed, so the device and application data already
				// added stay in place and the notifications still migrate.
				Log.Error(e, "Setting migration to ApplicationData failed!");
			}
		}

		[Obsolete]
		private void MigrateNotifications(Realm realm, LocalStorage localStorage)
		{
			var notifications = localStorage.FindAllNotifications();
			foreach (var notif in notifications)
			{
				// Each notification is added with update false after SetKey is called on it.
				realm.Add(new RNotification
				          {
					          ItemCode = notif.ItemCode,
					          NotificationType = notif.NotificationType,
					          RecordDate = notif.RecordDate,
					          FlaggedItemType = notif.FlaggedItemType
				          }.SetKey(), false);
			}
		}

		[Obsolete]
		private void PatchDocumentNumber(LocalStorage localStorage)
		{
			// Runs on the legacy storage, not on the Realm, after all the copies are done.
			localStorage.PatchDocumentNumber();
		}
	}
}
