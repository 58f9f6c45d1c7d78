// Stand-in for LINQ to SQL's System.Data.Linq.Table<TEntity>: a query over the rows of the context's database
// file, run by LINQ to Objects (each run goes through a copy of the rows as they are then); inserts and
// deletes wait for DataContext.SubmitChanges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace System.Data.Linq
{
    public sealed class Table<TEntity> : IQueryable<TEntity> where TEntity : class
    {
        private readonly DataContext context;
        private readonly IQueryable<TEntity> query;

        internal Table(DataContext context)
        {
            this.context = context;
            query = new EnumerableQuery<TEntity>(new Rows(this));
        }

        public Type ElementType
        {
            get { return typeof(TEntity); }
        }

        public Expression Expression
        {
            get { return query.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return query.Provider; }
        }

        public void InsertOnSubmit(TEntity entity)
        {
            context.Queue(typeof(TEntity), entity, true);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            context.Queue(typeof(TEntity), entity, false);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            foreach (TSubEntity entity in entities.ToList())
            {
                context.Queue(typeof(TEntity), entity, false);
            }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return context.Database.Snapshot<TEntity>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>What LINQ to Objects goes through: the table's rows, not the table (a query would call itself).</summary>
        private sealed class Rows : IEnumerable<TEntity>
        {
            private readonly Table<TEntity> table;

            public Rows(Table<TEntity> table)
            {
                this.table = table;
            }

            public IEnumerator<TEntity> GetEnumerator()
            {
                return table.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
