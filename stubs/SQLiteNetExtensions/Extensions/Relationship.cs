// Stand-in for SQLiteNetExtensions: what the relationship attributes of a class describe, worked out
// once per class by reflection and used by ReadOperations and WriteOperations.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    /// Works out, by reflection and cached per class, what each relationship-attributed property of
    /// a class describes: its kind, the related class and the foreign-key properties, found by
    /// matching ForeignKey(typeof(...)) against the class on the other side, with an exception when
    /// a needed key is missing. A OneToOne becomes ToOne when the owner holds a key to the target,
    /// and InverseOne otherwise. ReadOperations and WriteOperations then use each Relationship to
    /// read or assign the related objects as an array, list or single object, to move TextBlob
    /// values to and from JSON text, and to build quoted names and placeholder lists for their SQL.
    /// A primary key that is null, or that equals its value type's default, counts as not yet set.
    /// </summary>
    internal enum RelationshipKind
    {
        /// <summary>The foreign key is on the owner (ManyToOne, or OneToOne with the key on the owner).</summary>
        ToOne,
        /// <summary>One related row whose foreign key points at the owner (OneToOne with the key on the other side).</summary>
        InverseOne,
        /// <summary>The related rows' foreign key points at the owner (OneToMany).</summary>
        Many,
        /// <summary>Linked through the rows of an intermediate table (ManyToMany).</summary>
        ManyToMany,
        /// <summary>Kept as JSON in a text column of the owner (TextBlob).</summary>
        TextBlob
    }

    internal sealed class Relationship
    {
        private static readonly ConcurrentDictionary<Type, List<Relationship>> cache = new ConcurrentDictionary<Type, List<Relationship>>();

        public PropertyInfo Property;
        public RelationshipAttribute Attribute;
        public RelationshipKind Kind;
        /// <summary>The related class (the element class for lists).</summary>
        public Type Target;
        /// <summary>ToOne: the owner's foreign key. InverseOne, Many: the target's foreign key.</summary>
        public PropertyInfo ForeignKey;
        public Type Intermediate;
        public PropertyInfo IntermediateOwnerKey;
        public PropertyInfo IntermediateTargetKey;
        public PropertyInfo TextProperty;

        public bool Cascades(CascadeOperation operation)
        {
            return (Attribute.CascadeOperations & operation) == operation;
        }

        public bool IsList
        {
            get { return Kind == RelationshipKind.Many || Kind == RelationshipKind.ManyToMany; }
        }

        public static List<Relationship> Of(Type type)
        {
            return cache.GetOrAdd(type, Find);
        }

        private static List<Relationship> Find(Type type)
        {
            var result = new List<Relationship>();
            foreach (var property in type.GetRuntimeProperties())
            {
                var attribute = property.GetCustomAttribute<RelationshipAttribute>(true);
                if (attribute == null || property.GetMethod == null || property.GetMethod.IsStatic)
                {
                    continue;
                }

                var relationship = new Relationship { Property = property, Attribute = attribute };
                if (attribute is TextBlobAttribute textBlob)
                {
                    relationship.Kind = RelationshipKind.TextBlob;
                    relationship.TextProperty = type.GetRuntimeProperty(textBlob.TextProperty)
                        ?? throw new InvalidOperationException($"{type.Name}.{property.Name}: no text property {textBlob.TextProperty}");
                }
                else if (attribute is ManyToManyAttribute manyToMany)
                {
                    relationship.Kind = RelationshipKind.ManyToMany;
                    relationship.Target = ElementType(property.PropertyType);
                    relationship.Intermediate = manyToMany.IntermediateType;
                    relationship.IntermediateOwnerKey = ForeignKeyTo(manyToMany.IntermediateType, type, null);
                    relationship.IntermediateTargetKey = ForeignKeyTo(manyToMany.IntermediateType, relationship.Target, relationship.IntermediateOwnerKey);
                    Require(relationship.IntermediateOwnerKey, manyToMany.IntermediateType, type, property);
                    Require(relationship.IntermediateTargetKey, manyToMany.IntermediateType, relationship.Target, property);
                }
                else if (attribute is OneToManyAttribute)
                {
                    relationship.Kind = RelationshipKind.Many;
                    relationship.Target = ElementType(property.PropertyType);
                    relationship.ForeignKey = ForeignKeyTo(relationship.Target, type, null);
                    Require(relationship.ForeignKey, relationship.Target, type, property);
                }
                else if (attribute is ManyToOneAttribute)
                {
                    relationship.Kind = RelationshipKind.ToOne;
                    relationship.Target = property.PropertyType;
                    relationship.ForeignKey = ForeignKeyTo(type, relationship.Target, null);
                    Require(relationship.ForeignKey, type, relationship.Target, property);
                }
                else if (attribute is OneToOneAttribute)
                {
                    relationship.Target = property.PropertyType;
                    relationship.ForeignKey = ForeignKeyTo(type, relationship.Target, null);
                    relationship.Kind = RelationshipKind.ToOne;
                    if (relationship.ForeignKey == null)
                    {
                        relationship.ForeignKey = ForeignKeyTo(relationship.Target, type, null);
                        relationship.Kind = RelationshipKind.InverseOne;
                    }
                    Require(relationship.ForeignKey, relationship.Target, type, property);
                }
                result.Add(relationship);
            }
            return result;
        }

        private static PropertyInfo ForeignKeyTo(Type holder, Type target, PropertyInfo except)
        {
            return holder.GetRuntimeProperties().FirstOrDefault(p => p != except
                && p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == target);
        }

        private static void Require(PropertyInfo key, Type holder, Type target, PropertyInfo relationship)
        {
            if (key == null)
            {
                throw new InvalidOperationException(
                    $"{relationship.DeclaringType.Name}.{relationship.Name}: {holder.Name} has no property marked ForeignKey(typeof({target.Name}))");
            }
        }

        private static Type ElementType(Type listType)
        {
            if (listType.IsArray)
            {
                return listType.GetElementType();
            }
            var enumerable = listType.IsGenericType && listType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? listType
                : listType.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable.GetGenericArguments()[0];
        }

        /// <summary>
        /// The related objects held by the property of owner (empty for null).
        /// </summary>
        public List<object> Values(object owner)
        {
            var value = Property.GetValue(owner);
            if (value == null)
            {
                return new List<object>();
            }
            return IsList ? ((IEnumerable)value).Cast<object>().Where(v => v != null).ToList() : new List<object> { value };
        }

        /// <summary>
        /// Puts the loaded related objects into the property of owner, as a list of the property's type
        /// or as the single object.
        /// </summary>
        public void Assign(object owner, List<object> values)
        {
            if (!IsList)
            {
                Property.SetValue(owner, values.FirstOrDefault());
                return;
            }
            var propertyType = Property.PropertyType;
            if (propertyType.IsArray)
            {
                var array = Array.CreateInstance(Target, values.Count);
                for (int i = 0; i < values.Count; i++)
                {
                    array.SetValue(values[i], i);
                }
                Property.SetValue(owner, array);
                return;
            }
            var listType = typeof(List<>).MakeGenericType(Target);
            var list = (IList)(propertyType.IsAssignableFrom(listType) ? Activator.CreateInstance(listType) : Activator.CreateInstance(propertyType));
            foreach (var value in values)
            {
                list.Add(value);
            }
            Property.SetValue(owner, list);
        }

        /// <summary>
        /// Writes the object of a TextBlob property into its text property as JSON.
        /// </summary>
        public void WriteText(object owner)
        {
            var value = Property.GetValue(owner);
            TextProperty.SetValue(owner, value == null ? null : JsonSerializer.Serialize(value, Property.PropertyType));
        }

        /// <summary>
        /// Reads the object of a TextBlob property back from the JSON in its text property.
        /// </summary>
        public void ReadText(object owner)
        {
            var text = (string)TextProperty.GetValue(owner);
            Property.SetValue(owner, string.IsNullOrEmpty(text) ? null : JsonSerializer.Deserialize(text, Property.PropertyType));
        }

        public static bool HasKey(TableMapping mapping, object element)
        {
            var key = mapping.PK.GetValue(element);
            if (key == null)
            {
                return false;
            }
            var keyType = key.GetType();
            return !(keyType.IsValueType && key.Equals(Activator.CreateInstance(keyType)));
        }

        public static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        public static string Column(TableMapping mapping, PropertyInfo property)
        {
            return Quote(mapping.FindColumnWithPropertyName(property.Name).Name);
        }

        public static string Placeholders(int count)
        {
            return string.Join(",", Enumerable.Repeat("?", count));
        }

        public static TableMapping PrimaryKeyed(SQLiteConnection connection, Type type)
        {
            var mapping = connection.GetMapping(type);
            if (mapping.PK == null)
            {
                throw new InvalidOperationException($"{type.Name} has no primary key");
            }
            return mapping;
        }
    }
}
