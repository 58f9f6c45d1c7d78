// Stand-in for LINQ to SQL's System.Data.Linq.DataContext on the phone (SQL CE in isolated storage): the
// connection string "isostore:/X.sdf" names the file X.sdf in the phone folder's isolated storage, kept as JSON
// of each table's [Column] members. The rows of one file are shared by all contexts of the process (as one
// database would be); a context's inserts and deletes wait for SubmitChanges, which also writes the file with
// the current values of all rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PhoneStandIn;

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        internal readonly DatabaseFile Database;
        private readonly List<Tuple<Type, object, bool>> pending = new List<Tuple<Type, object, bool>>();

        public DataContext(string connectionString)
        {
            Database = DatabaseFile.Open(FilePath(connectionString));
            List<Type> entityTypes = new List<Type>();
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    field.SetValue(this, Activator.CreateInstance(field.FieldType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null));
                    entityTypes.Add(field.FieldType.GetGenericArguments()[0]);
                }
            }
            Database.Refresh(entityTypes);
        }

        public bool DatabaseExists()
        {
            return File.Exists(Database.Path);
        }

        public void CreateDatabase()
        {
            Database.Create();
        }

        public void DeleteDatabase()
        {
            Database.Delete();
        }

        /// <summary>Applies the waiting inserts (giving generated keys) and deletes, then writes the file.</summary>
        public void SubmitChanges()
        {
            lock (Database)
            {
                foreach (Tuple<Type, object, bool> change in pending)
                {
                    if (change.Item3)
                    {
                        Database.Insert(change.Item1, change.Item2);
                    }
                    else
                    {
                        Database.Rows(change.Item1).Remove(change.Item2);
                    }
                }
                pending.Clear();
                Database.Save();
            }
        }

        public void Dispose()
        {
        }

        internal void Queue(Type table, object entity, bool insert)
        {
            lock (Database)
            {
                pending.Add(Tuple.Create(table, entity, insert));
            }
        }

        /// <summary>"isostore:/X.sdf" to the file in isolated storage.</summary>
        private static string FilePath(string connectionString)
        {
            return Path.Combine(PhoneFolder.IsolatedStore, connectionString.Substring("isostore:/".Length));
        }
    }
}
