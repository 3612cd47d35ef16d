// Stand-in for SQLiteNetExtensions (SQLiteNetExtensions.Extensions.WriteOperations): writes and
// deletes rows of sqlite-net's own SQLiteConnection together with the links to the related rows that
// their relationship attributes describe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        private enum WriteMode
        {
            Insert,
            InsertOrReplace,
            Update
        }

        /// <summary>
        /// Inserts element, then writes its links: each related object's foreign key is set to
        /// element's key (related rows not yet stored are inserted), and rows that pointed at element
        /// but are no longer in its lists are unlinked. With recursive, related objects whose
        /// relationship is marked CascadeInsert are inserted with their own children.
        /// </summary>
        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.Write(element, WriteMode.Insert, recursive, new HashSet<object>());
        }

        /// <summary>
        /// As InsertWithChildren, but the row (and, with recursive, each stored related row) is written
        /// with InsertOrReplace, keyed on the primary key.
        /// </summary>
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.Write(element, WriteMode.InsertOrReplace, recursive, new HashSet<object>());
        }

        /// <summary>
        /// Updates element's row and rewrites its links to the related rows that are already stored. A
        /// list property that is null leaves that relationship's links as they are.
        /// </summary>
        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            conn.Write(element, WriteMode.Update, false, new HashSet<object>());
        }

        /// <summary>
        /// Deletes the rows of objects. With recursive, the rows related through relationships marked
        /// CascadeDelete are deleted as well, and theirs in turn.
        /// </summary>
        public static void DeleteAll(this SQLiteConnection conn, IEnumerable objects, bool recursive = false)
        {
            var deleted = new HashSet<Tuple<Type, object>>();
            foreach (var element in objects.Cast<object>().Where(o => o != null).ToList())
            {
                conn.Delete(element, recursive, deleted);
            }
        }

        private static void Write(this SQLiteConnection conn, object element, WriteMode mode, bool recursive, HashSet<object> written)
        {
            if (!written.Add(element))
            {
                return;
            }
            var type = element.GetType();
            var mapping = Relationship.PrimaryKeyed(conn, type);
            var relationships = Relationship.Of(type);

            // The owner's own columns first: text blobs and the foreign keys of its to-one relationships.
            foreach (var relationship in relationships)
            {
                if (relationship.Kind == RelationshipKind.TextBlob)
                {
                    relationship.WriteText(element);
                }
                else if (relationship.Kind == RelationshipKind.ToOne)
                {
                    var target = relationship.Property.GetValue(element);
                    if (target == null)
                    {
                        continue;
                    }
                    var targetMapping = Relationship.PrimaryKeyed(conn, relationship.Target);
                    if (recursive && mode != WriteMode.Update && relationship.Cascades(CascadeOperation.CascadeInsert)
                        && (mode == WriteMode.InsertOrReplace || !Relationship.HasKey(targetMapping, target)))
                    {
                        conn.Write(target, mode, true, written);
                    }
                    if (Relationship.HasKey(targetMapping, target))
                    {
                        SetValue(relationship.ForeignKey, element, targetMapping.PK.GetValue(target));
                    }
                }
            }

            switch (mode)
            {
                case WriteMode.Insert:
                    conn.Insert(element);
                    break;
                case WriteMode.InsertOrReplace:
                    // A row whose auto-increment key is unset is new: it is inserted and given its key.
                    if (mapping.PK.IsAutoInc && !Relationship.HasKey(mapping, element))
                        conn.Insert(element);
                    else
                        conn.InsertOrReplace(element);
                    break;
                default:
                    conn.Update(element);
                    break;
            }
            var key = mapping.PK.GetValue(element);

            // Then the rows that point at the owner.
            foreach (var relationship in relationships)
            {
                if (relationship.Kind == RelationshipKind.ToOne || relationship.Kind == RelationshipKind.TextBlob
                    || relationship.Property.GetValue(element) == null)
                {
                    continue;
                }
                var targetMapping = Relationship.PrimaryKeyed(conn, relationship.Target);
                var children = relationship.Values(element);
                foreach (var child in children)
                {
                    if (relationship.Kind != RelationshipKind.ManyToMany)
                    {
                        SetValue(relationship.ForeignKey, child, key);
                    }
                    if (mode == WriteMode.Update || written.Contains(child))
                    {
                        continue;
                    }
                    bool cascade = recursive && relationship.Cascades(CascadeOperation.CascadeInsert);
                    if (!Relationship.HasKey(targetMapping, child))
                    {
                        if (cascade)
                        {
                            conn.Write(child, WriteMode.Insert, true, written);
                        }
                        else
                        {
                            conn.Insert(child);
                        }
                    }
                    else if (cascade && mode == WriteMode.InsertOrReplace)
                    {
                        conn.Write(child, WriteMode.InsertOrReplace, true, written);
                    }
                }

                var childKeys = children.Where(c => Relationship.HasKey(targetMapping, c)).Select(c => targetMapping.PK.GetValue(c)).Distinct().ToList();
                if (relationship.Kind == RelationshipKind.ManyToMany)
                {
                    conn.WriteIntermediateRows(relationship, key, childKeys);
                }
                else
                {
                    conn.WriteForeignKeys(relationship, targetMapping, key, childKeys);
                }
            }
        }

        /// <summary>
        /// Points the rows with childKeys at the owner's key and unlinks the other rows that pointed at it.
        /// </summary>
        private static void WriteForeignKeys(this SQLiteConnection conn, Relationship relationship, TableMapping targetMapping, object key, List<object> childKeys)
        {
            var table = Relationship.Quote(targetMapping.TableName);
            var foreignKey = Relationship.Column(targetMapping, relationship.ForeignKey);
            var primaryKey = Relationship.Quote(targetMapping.PK.Name);

            var linked = conn.Query(targetMapping, $"select * from {table} where {foreignKey} = ?", key)
                .Select(row => targetMapping.PK.GetValue(row)).ToList();
            var stale = linked.Where(k => !childKeys.Contains(k)).ToList();

            foreach (var chunk in Chunks(stale))
            {
                conn.Execute($"update {table} set {foreignKey} = NULL where {primaryKey} in ({Relationship.Placeholders(chunk.Count)})", chunk.ToArray());
            }
            foreach (var chunk in Chunks(childKeys))
            {
                var args = new List<object> { key };
                args.AddRange(chunk);
                conn.Execute($"update {table} set {foreignKey} = ? where {primaryKey} in ({Relationship.Placeholders(chunk.Count)})", args.ToArray());
            }
        }

        /// <summary>
        /// Makes the intermediate table hold exactly one row for each of childKeys with the owner's key.
        /// </summary>
        private static void WriteIntermediateRows(this SQLiteConnection conn, Relationship relationship, object key, List<object> childKeys)
        {
            var mapping = conn.GetMapping(relationship.Intermediate);
            var table = Relationship.Quote(mapping.TableName);
            var ownerKey = Relationship.Column(mapping, relationship.IntermediateOwnerKey);
            var targetKey = Relationship.Column(mapping, relationship.IntermediateTargetKey);

            var linked = conn.Query(mapping, $"select * from {table} where {ownerKey} = ?", key)
                .Select(row => relationship.IntermediateTargetKey.GetValue(row)).ToList();
            foreach (var stale in linked.Where(k => !childKeys.Contains(k)).Distinct())
            {
                conn.Execute($"delete from {table} where {ownerKey} = ? and {targetKey} = ?", key, stale);
            }
            foreach (var missing in childKeys.Where(k => !linked.Contains(k)))
            {
                var row = Activator.CreateInstance(relationship.Intermediate);
                SetValue(relationship.IntermediateOwnerKey, row, key);
                SetValue(relationship.IntermediateTargetKey, row, missing);
                conn.Insert(row);
            }
        }

        private static void Delete(this SQLiteConnection conn, object element, bool recursive, HashSet<Tuple<Type, object>> deleted)
        {
            var type = element.GetType();
            var mapping = Relationship.PrimaryKeyed(conn, type);
            var key = mapping.PK.GetValue(element);
            if (!deleted.Add(Tuple.Create(type, key)))
            {
                return;
            }

            var afterwards = new List<object>();
            if (recursive)
            {
                foreach (var relationship in Relationship.Of(type))
                {
                    if (relationship.Kind == RelationshipKind.TextBlob || !relationship.Cascades(CascadeOperation.CascadeDelete))
                    {
                        continue;
                    }
                    var targetMapping = Relationship.PrimaryKeyed(conn, relationship.Target);
                    var related = conn.ReadRelated(relationship, mapping, targetMapping, element);
                    if (relationship.Kind == RelationshipKind.ToOne)
                    {
                        // The row this one points at goes after it.
                        afterwards.AddRange(related);
                        continue;
                    }
                    if (relationship.Kind == RelationshipKind.ManyToMany)
                    {
                        var intermediate = conn.GetMapping(relationship.Intermediate);
                        conn.Execute($"delete from {Relationship.Quote(intermediate.TableName)} where {Relationship.Column(intermediate, relationship.IntermediateOwnerKey)} = ?", key);
                    }
                    foreach (var child in related)
                    {
                        conn.Delete(child, true, deleted);
                    }
                }
            }

            conn.Delete(element);
            foreach (var target in afterwards)
            {
                conn.Delete(target, true, deleted);
            }
        }

        private static void SetValue(PropertyInfo property, object element, object value)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (value != null && !type.IsInstanceOfType(value))
            {
                value = Convert.ChangeType(value, type);
            }
            property.SetValue(element, value);
        }

        private static IEnumerable<List<object>> Chunks(List<object> keys)
        {
            for (int i = 0; i < keys.Count; i += 500)
            {
                yield return keys.Skip(i).Take(500).ToList();
            }
        }
    }
}
