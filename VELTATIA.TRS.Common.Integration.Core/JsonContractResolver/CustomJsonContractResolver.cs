/*
 * Customizes Json.NET contracts so that empty collections are left out of the output and a fixed
 * set of known property names is written in a set order. CreateProperty wraps each collection
 * property's ShouldSerialize check as members are built. CreateProperties then gives Order values
 * by JSON name and sorts the list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.Common.Integration.Core.JsonContractResolver
{
    public class CustomJsonContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // An unset DefaultValueHandling counts as Ignore, so empty collections are skipped by
            // default; Ignore and IgnoreAndPopulate carry the flag, while Include and Populate do
            // not.
            var ignoreEmptyCollection = (property.DefaultValueHandling ?? DefaultValueHandling.Ignore)
                .HasFlag(DefaultValueHandling.Ignore);
            // String is excluded because it implements IEnumerable and would otherwise be treated
            // as a character collection.
            if (ignoreEmptyCollection &&
                !typeof(string).IsAssignableFrom(property.PropertyType) &&
                typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
            {
                // Only a value that is an ICollection with Count 0 is suppressed; null or a
                // non-ICollection enumerable is still written.
                Predicate<object> newShouldSerialize = obj => !(property.ValueProvider.GetValue(obj) is ICollection collection) || collection.Count != 0;
                Predicate<object> oldShouldSerialize = property.ShouldSerialize;
                // Chains with any existing ShouldSerialize, so both checks must pass.
                property.ShouldSerialize = (oldShouldSerialize != null)
                    ? o => oldShouldSerialize(o) && newShouldSerialize(o)
                    : newShouldSerialize;
            }

            return property;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var properties = base.CreateProperties(type, memberSerialization).ToList();
            foreach (var property in properties)
            {
                // Names match case-insensitively, so Title and title both get Order 4; unlisted
                // properties keep their existing Order.
                if (string.Equals(property.PropertyName, "dossierIdentificationInfo", StringComparison.InvariantCultureIgnoreCase)) property.Order = 1;
                if (string.Equals(property.PropertyName, "dossierInfo", StringComparison.InvariantCultureIgnoreCase)) property.Order = 2;
                if (string.Equals(property.PropertyName, "dossierContent", StringComparison.InvariantCultureIgnoreCase)) property.Order = 3;

                if (string.Equals(property.PropertyName, "title", StringComparison.InvariantCultureIgnoreCase)) property.Order = 4;
                if (string.Equals(property.PropertyName, "flagDocument", StringComparison.InvariantCultureIgnoreCase)) property.Order = 5;
                if (string.Equals(property.PropertyName, "referenceNumber", StringComparison.InvariantCultureIgnoreCase)) property.Order = 6;
                if (string.Equals(property.PropertyName, "status", StringComparison.InvariantCultureIgnoreCase)) property.Order = 7;
                if (string.Equals(property.PropertyName, "error", StringComparison.InvariantCultureIgnoreCase)) property.Order = 8;
                if (string.Equals(property.PropertyName, "documentIdOrleafId", StringComparison.InvariantCultureIgnoreCase)) property.Order = 9;

                if (string.Equals(property.PropertyName, "folderDocumentContent", StringComparison.InvariantCultureIgnoreCase)) property.Order = 10;
            }
            // A null Order sorts before any number and OrderBy is stable, so Id (no Order),
            // Status, Title become Id, Title (4), Status (7).
            return properties.OrderBy(p => p.Order).ToList();
        }
    }
}
