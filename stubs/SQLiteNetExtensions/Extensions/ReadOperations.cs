// Stand-in for SQLiteNetExtensions (SQLiteNetExtensions.Extensions.ReadOperations): reads rows of
// sqlite-net's own SQLiteConnection together with the related rows their relationship attributes
// describe.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// The rows of T that match filter (all rows for null), each with its related objects loaded.
        /// Without recursive, one level is loaded; with it, the related objects' relationships marked
        /// CascadeRead are followed as well.
        /// </summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = conn.Table<T>();
            var elements = (filter == null ? query : query.Where(filter)).ToList();
            var loaded = new Dictionary<Tuple<Type, object>, object>();
            foreach (var element in elements)
            {
                conn.LoadChildren(element, recursive, true, loaded);
            }
            return elements;
        }

        /// <summary>
        /// The row of T with primary key pk with its related objects loaded, or null when there is none.
        /// </summary>
        public static T FindWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : new()
        {
            var element = conn.Find<T>(pk);
            if (element != null)
            {
                conn.LoadChildren(element, recursive, true, new Dictionary<Tuple<Type, object>, object>());
            }
            return element;
        }

        /// <summary>
        /// Fills the relationship properties of element from the database. The first level loads every
        /// relationship; deeper levels (recursive only) those marked CascadeRead. loaded keeps each row
        /// read in this call once, so relationships that lead back do not loop.
        /// </summary>
        internal static void LoadChildren(this SQLiteConnection conn, object element, bool recursive, bool firstLevel, Dictionary<Tuple<Type, object>, object> loaded)
        {
            var type = element.GetType();
            var mapping = Relationship.PrimaryKeyed(conn, type);
            loaded[Tuple.Create(type, mapping.PK.GetValue(element))] = element;

            foreach (var relationship in Relationship.Of(type))
            {
                if (!firstLevel && !relationship.Cascades(CascadeOperation.CascadeRead))
                {
                    continue;
                }
                if (relationship.Kind == RelationshipKind.TextBlob)
                {
                    relationship.ReadText(element);
                    continue;
                }

                var targetMapping = Relationship.PrimaryKeyed(conn, relationship.Target);
                var fresh = new List<object>();
                var values = new List<object>();
                foreach (var row in conn.ReadRelated(relationship, mapping, targetMapping, element))
                {
                    var key = Tuple.Create(relationship.Target, targetMapping.PK.GetValue(row));
                    if (loaded.TryGetValue(key, out var known))
                    {
                        values.Add(known);
                    }
                    else
                    {
                        loaded[key] = row;
                        values.Add(row);
                        fresh.Add(row);
                    }
                }
                relationship.Assign(element, values);

                if (recursive && relationship.Cascades(CascadeOperation.CascadeRead))
                {
                    foreach (var row in fresh)
                    {
                        conn.LoadChildren(row, true, false, loaded);
                    }
                }
            }
        }

        /// <summary>
        /// The rows of the relationship's target table related to element.
        /// </summary>
        internal static List<object> ReadRelated(this SQLiteConnection conn, Relationship relationship, TableMapping mapping, TableMapping targetMapping, object element)
        {
            var table = Relationship.Quote(targetMapping.TableName);
            var targetKey = Relationship.Quote(targetMapping.PK.Name);
            switch (relationship.Kind)
            {
                case RelationshipKind.ToOne:
                    var foreignKey = relationship.ForeignKey.GetValue(element);
                    if (foreignKey == null)
                    {
                        return new List<object>();
                    }
                    var target = conn.Find(foreignKey, targetMapping);
                    return target == null ? new List<object>() : new List<object> { target };

                case RelationshipKind.InverseOne:
                case RelationshipKind.Many:
                    var rows = conn.Query(targetMapping,
                        $"select * from {table} where {Relationship.Column(targetMapping, relationship.ForeignKey)} = ? order by {targetKey}",
                        mapping.PK.GetValue(element));
                    return relationship.Kind == RelationshipKind.Many ? rows : rows.Take(1).ToList();

                case RelationshipKind.ManyToMany:
                    var intermediateMapping = conn.GetMapping(relationship.Intermediate);
                    return conn.Query(targetMapping,
                        $"select t.* from {table} t inner join {Relationship.Quote(intermediateMapping.TableName)} i"
                        + $" on i.{Relationship.Column(intermediateMapping, relationship.IntermediateTargetKey)} = t.{targetKey}"
                        + $" where i.{Relationship.Column(intermediateMapping, relationship.IntermediateOwnerKey)} = ? order by t.{targetKey}",
                        mapping.PK.GetValue(element));
            }
            return new List<object>();
        }
    }
}
