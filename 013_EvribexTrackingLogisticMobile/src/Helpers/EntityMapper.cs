/*
 * Converts between the app's Realm models (R-prefixed types) and repository messages, product
 * messages and contract business-entity types through one AutoMapper configuration that is built
 * lazily on the first Map call. Each Map overload first stores the caller's Realm in a per-thread
 * field and then runs the mapping. For business entities, device settings, roles and features, an
 * after-map step adds the result to that Realm, or skips the add when no Realm was given. Contract
 * business entities get synthetic keys and fixed address values, and relation entities also get a
 * relation name derived from their type id.
 */
using System;
using System.Collections.Generic;

using AutoMapper;

using Evribex.Tracking.Contract;
using Evribex.Tracking.Contract.ComplexType;
using Evribex.Tracking.Logistic.Mobile.Model;

using Realms;
using RepositoryMessages = Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using RepositoryObjects = Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using MessagingData = Evribex.Tracking.Repository.Transmission.Messages;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public static class EntityMapper
    {
        private static bool _initialized = false;
        private static Mapper _mapper = null;

        /// <summary>
        /// Each thread has its own copy, so AfterMap callbacks running on a thread use the Realm
        /// passed to the Map call on that same thread.
        /// </summary>
        [ThreadStatic]
        private static Realm realm;

        private static void Initialize()
        {
            var c = new MapperConfiguration(cfg =>
            {
                // Properties is ignored, so the mapper leaves whatever the destination already
                // holds there.
                cfg.CreateMap<RBusinessEntity, RepositoryObjects.BusinessEntity>()
                    .ForMember(b => b.Country, opt => opt.MapFrom(o => o.IsoCountryCode))
                    .ForMember(b => b.Properties, opt => opt.Ignore());

                // Builds a minimal partner core with one key of the form
                // urn:evribex:be:sc:{SystemCode}.{Code}, e.g. SystemCode "A" and Code "42" give
                // urn:evribex:be:sc:A.42; the address fields get the fixed value MOBILE.
                cfg.CreateMap<RBusinessEntity, BusinessEntityCore>()
                    .ForMember(b => b.Keys, opt => opt.MapFrom(o => new List<string>() { @$"urn:evribex:be:sc:{o.SystemCode}.{o.Code}" }))
                    .ForMember(b => b.Name, opt => opt.MapFrom(o => o.Name))
                    .ForMember(b => b.Address1, opt => opt.MapFrom(o => "MOBILE"))
                    .ForMember(b => b.City, opt => opt.MapFrom(o => "MOBILE"))
                    .ForMember(b => b.Zip, opt => opt.MapFrom(o => "MOBILE"))
                    .ForMember(b => b.Country, opt => opt.MapFrom(o => o.IsoCountryCode))
                    .ForMember(b => b.Properties, opt => opt.MapFrom(o => new List<Property>()))
                    ;
                // Same as the core map, plus a relation name derived from the type id; for
                // example, BusinessEntityTypeId 4 gives Relation "soldto", while 3 throws and
                // makes this mapping fail.
                cfg.CreateMap<RBusinessEntity, BusinessEntityRel>()
                    .ForMember(b => b.Keys, opt => opt.MapFrom(o => new List<string>() { @$"urn:evribex:be:sc:{o.SystemCode}.{o.Code}" }))
                    .ForMember(b => b.Name, opt => opt.MapFrom(o => o.Name))
                    .ForMember(b => b.Address1, opt => opt.MapFrom(o => "MOBILE"))
                    .ForMember(b => b.City, opt => opt.MapFrom(o => "MOBILE"))
                    .ForMember(b => b.Zip, opt => opt.MapFrom(o => "MOBILE"))
                    .ForMember(b => b.Country, opt => opt.MapFrom(o => o.IsoCountryCode))
                    .ForMember(b => b.Properties, opt => opt.MapFrom(o => new List<Property>()))
                    .ForMember(b => b.Relation, opt => opt.MapFrom(o => RetrieveTrackingRelation(o.BusinessEntityTypeId)))
                    ;

                // Members are matched by name only, and the result is not added to any Realm.
                cfg.CreateMap<RepositoryMessages.Device, RDevice>();

                // With update: true, the add replaces a stored object that has the same primary
                // key instead of failing on the duplicate.
                cfg.CreateMap<RepositoryMessages.BusinessEntity, RBusinessEntity>()
                    .AfterMap((a, b) => AddToRealm(a, b));
                cfg.CreateMap<RepositoryMessages.DeviceSetting, RDeviceSetting>()
                    .AfterMap((a, b) => AddToRealm(a, b));
                cfg.CreateMap<RepositoryMessages.Role, RRole>()
                    .AfterMap((a, b) => AddToRealm(a, b));
                cfg.CreateMap<RepositoryMessages.Feature, RFeature>()
                    .AfterMap((a, b) => AddToRealm(a, b));
                // Unlike the maps above it, this one adds nothing to the Realm.
                cfg.CreateMap<RepositoryMessages.Template, RTemplate>();

                cfg.CreateMap<MessagingData.ProductMessageV2, RProduct>()
                    .ForMember(p => p.ValidFromDate, a => a.MapFrom(src => src.ValidFrom))
                    .ForMember(p => p.UnitTypeName, a => a.MapFrom(src => src.UnitTypeOriginal));

                // The key is composed from three codes so that each master, alternate and customer
                // combination maps to one key.
                cfg.CreateMap<MessagingData.ProductMessageMappingV2, RProductMapping>()
                    .ForMember(pm => pm.Key, a => a.MapFrom(src => RProductMapping.BuildKey(src.MasterProductCode, src.AlternateProductCode, src.CustomerCode)));

                cfg.CreateMap<Evribex.Tracking.Logistic.Mobile.HEventTypeDescriptor, REventTypeDescriptor>();
                cfg.CreateMap<Evribex.Tracking.Logistic.Mobile.HEventTypeDescriptorProperty, RLegislationProperty>();
            });

            _initialized = true;
            _mapper = new Mapper(c);
        }

        private static void AddToRealm<TSource, TDestination>(TSource a, TDestination destination)
            where TDestination : RealmObject
        {
            // With a null Realm the add is skipped, so the mapped object stays unmanaged.
            realm?.Add(destination, update: true);
        }

        public static TDestination Map<TDestination>(object source, Realm realm = null) where TDestination : class
        {
            // The configuration is rebuilt whenever either the flag is false or no mapper exists.
            if (!_initialized || _mapper == null)
            {
                Initialize();
            }
            // This always overwrites the field, so passing null clears a Realm left from an
            // earlier call on this thread instead of reusing it.
            EntityMapper.realm = realm;
            var target = _mapper.Map<TDestination>(source);
            return target;
        }

        /// <summary>
        /// This overload writes into the caller's existing destination instance rather than
        /// creating a new one, and any after-map add then applies to that instance.
        /// </summary>
        public static TDestination Map<TSource, TDestination>(TSource source, TDestination destination, Realm realm = null) where TDestination : class
        {
            if (!_initialized || _mapper == null)
            {
                Initialize();
            }
            EntityMapper.realm = realm;
            var target = _mapper.Map<TSource, TDestination>(source, destination);
            return target;
        }

        private static string RetrieveTrackingRelation(byte businessEntityTypeId)
        {
            switch (businessEntityTypeId)
            {
                case 2: // Stock Owner
                    return "stockowner";
                case 4: // Sold To
                    return "soldto";
                case 5: // Destination
                    return "destination";
                case 1: // Scanning Location
                    return "scanninglocation";
                default:
                    // Types 3, 0 and every value above 5 reach this case.
                    throw new NotSupportedException($"RetrieveTrackingRelation. Business entity type is not yet supported: {businessEntityTypeId}");
            }
        }
    }
}
