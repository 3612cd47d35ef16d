// Stand-in for SQLiteNetExtensions (SQLiteNetExtensions.Attributes.CascadeOperation): which operations
// follow a relationship to the related rows.
using System;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }
}
