// Stand-in for LINQ to SQL's mapping attributes (System.Data.Linq.Mapping) and System.Data.Linq.Binary:
// the local database stand-in (DataContext) reads [Table] and [Column] to know what to keep.
using System;

namespace System.Data.Linq.Mapping
{
    public enum AutoSync
    {
        OnInsert
    }

    public enum UpdateCheck
    {
        Never
    }

    public sealed class TableAttribute : Attribute
    {
    }

    /// <summary>A kept member; IsPrimaryKey + IsDbGenerated members get the next number on insert; IsVersion members are not kept.</summary>
    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public string DbType { get; set; }
        public bool CanBeNull { get; set; }
        public AutoSync AutoSync { get; set; }
        public UpdateCheck UpdateCheck { get; set; }
        public bool IsVersion { get; set; }
    }
}

namespace System.Data.Linq
{
    /// <summary>A row version value; the app's entities only declare fields of this type, and they are not kept.</summary>
    public sealed class Binary
    {
    }
}
