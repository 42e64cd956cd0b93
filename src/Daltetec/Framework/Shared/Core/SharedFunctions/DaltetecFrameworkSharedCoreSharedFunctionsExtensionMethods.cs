/*
 * Tracks which properties of an IPartiallyValid object are valid, using a packed bit array kept in
 * its ValidProperties list. Both methods rebuild the same ordering on every call: the object's
 * public properties that carry DataMemberAttribute, sorted by name. The property at sorted index i
 * maps to word i / 32, bit i % 32. A set bit marks the property invalid. A clear bit or a null
 * list means valid, so nothing reads as invalid until SetIsValid has set a bit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        public static void SetIsValid<T>(this IPartiallyValid poco, Expression<Func<T>> propertyExpression, bool value)
        {
            var propertyName = propertyExpression.ExtractPropertyName();
            var bitPosition = 0;
            var uintPosition = 0;
            // Adding, removing or renaming a DataMember property shifts the index of every
            // property sorted after it, so bits stored earlier would then refer to other
            // properties.
            var properties = poco.GetType().GetProperties().Where(property => property.GetCustomAttributes(true).Any(x => x is DataMemberAttribute)).OrderBy(property => property.Name).ToArray();
            if (poco.ValidProperties == null)
            {
                // Example: 40 DataMember properties need Ceiling(40 / 32.0) = 2 words, both zero,
                // so every property starts out valid.
                var uintsNeeded = (int)Math.Ceiling(properties.Length / 32.0);
                poco.ValidProperties = new List<uint>(new uint[uintsNeeded]);
            }
            foreach (var property in properties)
            {
                // A name that matches no DataMember property leaves the bits unchanged.
                if (property.Name == propertyName)
                {
                    var bitMask = 1u << bitPosition;
                    if (value)
                    {
                        var clearMask = uint.MaxValue ^ bitMask;
                        poco.ValidProperties[uintPosition] &= clearMask;
                    }
                    else
                    {
                        poco.ValidProperties[uintPosition] |= bitMask;
                    }

                    break;
                }
                ++bitPosition;
                if (bitPosition >= 32)
                {
                    ++uintPosition;
                    bitPosition = 0;
                }
            }
        }
        public static bool GetIsValid<T>(this IPartiallyValid poco, Expression<Func<T>> propertyExpression)
        {
            if (poco.ValidProperties == null)
                return true;
            var propertyName = propertyExpression.ExtractPropertyName();
            var bitPosition = 0;
            var uintPosition = 0;
            var properties = poco.GetType().GetProperties().Where(property => property.GetCustomAttributes(true).Any(x => x is DataMemberAttribute)).OrderBy(property => property.Name).ToArray();
            foreach (var property in properties)
            {
                if (property.Name == propertyName)
                {
                    var bitMask = 1u << bitPosition;
                    return ((poco.ValidProperties[uintPosition] & bitMask) == 0);
                }
                ++bitPosition;
                if (bitPosition >= 32)
                {
                    ++uintPosition;
                    bitPosition = 0;
                }
            }
            // Names that match no DataMember property read as valid.
            return true;

        }
    }
}
