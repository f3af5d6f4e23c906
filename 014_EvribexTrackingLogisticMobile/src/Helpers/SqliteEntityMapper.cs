/*
 * Converts between transmission message and object types and the local SQLite model types through
 * one AutoMapper instance, which is built lazily on the first Map call. Both Map overloads check
 * the volatile flag, run Initialize while it is still false, and then delegate to the shared
 * mapper, so callers need no setup step. Most maps copy members by matching names; only the map
 * from local to transmission BusinessEntity and the product map configure members explicitly.
 */
using System;
using System.Linq;
using AutoMapper;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Repository.Transmission.Interfaces;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Evribex.Tracking.Repository.Transmission.Messages;
using BusinessEntity = Evribex.Tracking.Logistic.Mobile.Model.BusinessEntity;
using ProductMapping = Evribex.Tracking.Logistic.Mobile.Model.ProductMapping;
using Document = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Document;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    using Properties = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Properties;
	public static class SqliteEntityMapper
	{
		/// <summary>
		/// Read on every Map call; it is set only at the end of Initialize, after _mapper has been
		/// assigned.
		/// </summary>
		static volatile bool _initialized;
		static Mapper _mapper;

		[Obsolete]
		static void Initialize()
		{
			var config = new MapperConfiguration(cfg =>
				{
					cfg.CreateMap<BusinessEntity, Evribex.Tracking.Repository.Transmission.Interfaces.Objects.BusinessEntity>()
					   .ForMember(b => b.Country, opt => { opt.MapFrom(o => o.IsoCountryCode); })
					   .ForMember(b => b.Properties, opt =>
					                                 {
						                                 // An absent or empty property list maps to null
						                                 // rather than an empty array. Otherwise entries with
						                                 // an empty name or value are dropped: three
						                                 // properties where one has an empty Value become a
						                                 // two-element array, and a list whose entries are
						                                 // all dropped becomes an empty array, not null.
						                                 opt.MapFrom(o =>
						                                             o.BusinessEntityProperties != null && o.BusinessEntityProperties.Any()
							                                             ? o.BusinessEntityProperties
							                                                .Where(bp => ! string.IsNullOrEmpty(bp.Value) && ! string.IsNullOrEmpty(bp.Name)).Select(bp => new Properties {Key = bp.Name, Value = bp.Value})
							                                                .ToArray()
							                                             : null);
					                                 });
					cfg.CreateMap<Document, PreparationDocument>();
					cfg.CreateMap<Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Device, Evribex.Tracking.Logistic.Mobile.Model.Device>();
					cfg.CreateMap<Evribex.Tracking.Repository.Transmission.Interfaces.Messages.BusinessEntity, Evribex.Tracking.Logistic.Mobile.Model.BusinessEntity>();
					cfg.CreateMap<Evribex.Tracking.Repository.Transmission.Interfaces.Messages.DeviceSetting, Evribex.Tracking.Logistic.Mobile.Model.DeviceSetting>();
					cfg.CreateMap<Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Role, Evribex.Tracking.Logistic.Mobile.Model.Role>();
					cfg.CreateMap<Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Feature, Evribex.Tracking.Logistic.Mobile.Model.Feature>();
					// The product's UnitTypeName is taken from UnitTypeOriginal; all other members
					// map by name.
					cfg.CreateMap<ProductMessageV2, Product>()
					   .ForMember(p => p.UnitTypeName, a => { a.MapFrom(src => src.UnitTypeOriginal); });
					cfg.CreateMap<ProductMessageMappingV2, ProductMapping>();
					cfg.CreateMap<Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Template, Tracking.Logistic.Mobile.Model.Template>();
				});
			// The mapper is assigned before the flag is set, so a thread that sees the flag true
			// also sees the mapper.
			_mapper = new Mapper(config);
			_initialized = true;
		}

		public static TDestination Map<TDestination>(object source) where TDestination : class
		{
			if (!_initialized)
				Initialize();
			return _mapper.Map<TDestination>(source);
		}

		/// <summary>
		/// Fills the given destination instance instead of creating a new one, and returns the
		/// mapped result.
		/// </summary>
		public static TDestination Map<TSource, TDestination>(TSource source, TDestination destination) where TDestination : class
		{
			if (!_initialized)
				Initialize();
			return _mapper.Map(source, destination);
		}
		
		/// <summary>
		/// Only three entity types are recognised: StockOwner and SoldTo return their own enum
		/// names, ShipTo returns "Destination", and any other value throws NotSupportedException
		/// with the numeric id in the message.
		/// </summary>
		private static string RetrieveRelation(byte businessEntityTypeId)
		{
			switch (businessEntityTypeId)
			{
				case (byte) BusinessEntityTypeIds.StockOwner: return nameof(BusinessEntityTypeIds.StockOwner);
				case (byte)BusinessEntityTypeIds.SoldTo:return nameof(BusinessEntityTypeIds.SoldTo);
				case (byte)BusinessEntityTypeIds.ShipTo:return "Destination";
				default: throw new NotSupportedException($"RetrieveRelation. Business entity type is not yet supported: {businessEntityTypeId}");
			}
		}
	}
}
