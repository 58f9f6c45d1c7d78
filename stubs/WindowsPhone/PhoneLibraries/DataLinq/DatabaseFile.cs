// Part of the LINQ to SQL stand-in: the rows of one .sdf file of isolated storage, shared by the process's
// DataContexts, read from and written to the file as JSON ({ "Table": [ { "Column": value, ... } ] }).
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace System.Data.Linq
{
    internal sealed class DatabaseFile
    {
        private static readonly Dictionary<string, DatabaseFile> files = new Dictionary<string, DatabaseFile>();
        private static readonly Dictionary<Type, List<MemberInfo>> columns = new Dictionary<Type, List<MemberInfo>>();
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

        private readonly Dictionary<Type, List<object>> tables = new Dictionary<Type, List<object>>();
        private DateTime fileTime = DateTime.MinValue;

        private DatabaseFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public static DatabaseFile Open(string path)
        {
            lock (files)
            {
                DatabaseFile database;
                if (!files.TryGetValue(path, out database))
                {
                    database = new DatabaseFile(path);
                    files.Add(path, database);
                }
                return database;
            }
        }

        /// <summary>Adds the context's tables; reads the file again when someone else changed it since this process read or wrote it.</summary>
        public void Refresh(List<Type> entityTypes)
        {
            lock (this)
            {
                List<Type> added = entityTypes.Where(t => !tables.ContainsKey(t)).ToList();
                foreach (Type type in added)
                {
                    tables.Add(type, new List<object>());
                }
                Read(fileTime != FileTime() ? tables.Keys.ToList() : added);
            }
        }

        public List<object> Rows(Type entityType)
        {
            lock (this)
            {
                List<object> rows;
                if (!tables.TryGetValue(entityType, out rows))
                {
                    rows = new List<object>();
                    tables.Add(entityType, rows);
                }
                return rows;
            }
        }

        /// <summary>A copy of the rows, so that the caller may delete while it goes through them.</summary>
        public List<T> Snapshot<T>()
        {
            lock (this)
            {
                return Rows(typeof(T)).Cast<T>().ToList();
            }
        }

        /// <summary>Adds a row; its generated key (IsPrimaryKey and IsDbGenerated) becomes the largest one plus one.</summary>
        public void Insert(Type entityType, object entity)
        {
            lock (this)
            {
                List<object> rows = Rows(entityType);
                if (rows.Contains(entity))
                {
                    return;
                }
                foreach (MemberInfo member in Columns(entityType))
                {
                    ColumnAttribute column = member.GetCustomAttribute<ColumnAttribute>();
                    // The new key is one more than the largest key now in the table, with 0 when
                    // the table is empty (keys 1, 2 and 5 give 6; no rows give 1). If the row with
                    // the largest key is deleted and submitted, its key is handed out again. A SQL
                    // Server CE identity column does not reuse values that way.
                    if (column.IsPrimaryKey && column.IsDbGenerated)
                    {
                        long max = 0;
                        foreach (object row in rows)
                        {
                            max = Math.Max(max, Convert.ToInt64(GetValue(member, row)));
                        }
                        SetValue(member, entity, Convert.ChangeType(max + 1, MemberType(member)));
                    }
                }
                rows.Add(entity);
            }
        }

        public void Create()
        {
            Save();
        }

        public void Delete()
        {
            lock (this)
            {
                File.Delete(Path);
                foreach (List<object> rows in tables.Values)
                {
                    rows.Clear();
                }
                fileTime = FileTime();
            }
        }

        public void Save()
        {
            lock (this)
            {
                JsonObject root = new JsonObject();
                foreach (KeyValuePair<Type, List<object>> table in tables)
                {
                    JsonArray rows = new JsonArray();
                    foreach (object entity in table.Value)
                    {
                        JsonObject row = new JsonObject();
                        foreach (MemberInfo member in Columns(table.Key))
                        {
                            row[member.Name] = JsonSerializer.SerializeToNode(GetValue(member, entity), MemberType(member), options);
                        }
                        rows.Add(row);
                    }
                    root[table.Key.Name] = rows;
                }
                string temp = Path + ".tmp";
                File.WriteAllText(temp, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, Path, true);
                fileTime = FileTime();
            }
        }

        private void Read(List<Type> entityTypes)
        {
            JsonObject root = File.Exists(Path) ? (JsonObject)JsonNode.Parse(File.ReadAllText(Path)) : new JsonObject();
            foreach (Type type in entityTypes)
            {
                List<object> rows = tables[type];
                rows.Clear();
                JsonArray saved = root[type.Name] as JsonArray;
                if (saved == null)
                {
                    continue;
                }
                foreach (JsonObject row in saved)
                {
                    object entity = Activator.CreateInstance(type, true);
                    foreach (MemberInfo member in Columns(type))
                    {
                        JsonNode value;
                        if (row.TryGetPropertyValue(member.Name, out value))
                        {
                            SetValue(member, entity, value == null ? null : value.Deserialize(MemberType(member), options));
                        }
                    }
                    rows.Add(entity);
                }
            }
            fileTime = FileTime();
        }

        private DateTime FileTime()
        {
            return File.Exists(Path) ? File.GetLastWriteTimeUtc(Path) : DateTime.MinValue;
        }

        /// <summary>The entity's [Column] properties and fields, without the IsVersion ones.</summary>
        private static List<MemberInfo> Columns(Type entityType)
        {
            lock (columns)
            {
                List<MemberInfo> list;
                if (!columns.TryGetValue(entityType, out list))
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    // IsVersion members are left out, so a row version is never stored, read back
                    // or compared. LINQ to SQL instead uses such a column to detect conflicting
                    // updates.
                    list = entityType.GetProperties(flags).Cast<MemberInfo>().Concat(entityType.GetFields(flags))
                        .Where(m => m.GetCustomAttribute<ColumnAttribute>() != null && !m.GetCustomAttribute<ColumnAttribute>().IsVersion)
                        .ToList();
                    columns.Add(entityType, list);
                }
                return list;
            }
        }

        private static Type MemberType(MemberInfo member)
        {
            PropertyInfo property = member as PropertyInfo;
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        private static object GetValue(MemberInfo member, object entity)
        {
            PropertyInfo property = member as PropertyInfo;
            return property != null ? property.GetValue(entity) : ((FieldInfo)member).GetValue(entity);
        }

        private static void SetValue(MemberInfo member, object entity, object value)
        {
            PropertyInfo property = member as PropertyInfo;
            if (property != null)
            {
                property.SetValue(entity, value);
            }
            else
            {
                ((FieldInfo)member).SetValue(entity, value);
            }
        }
    }
}
