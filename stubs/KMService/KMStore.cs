// Stand-in for the KM services' data store (the server and its database are not in the code):
// one in-memory table of rows per data type, keyed by each row's ID property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BRARORIA.KM.Service.DataTransferObjects;

namespace KMService
{
    public class KMStore
    {
        readonly Dictionary<Type, IList> tables = new Dictionary<Type, IList>();

        /// <summary>The table of T; the host's caller fills the tables that no operation writes.</summary>
        public List<T> Rows<T>()
        {
            lock (tables)
            {
                IList table;
                if (!tables.TryGetValue(typeof(T), out table))
                {
                    tables[typeof(T)] = table = new List<T>();
                }
                return (List<T>)table;
            }
        }

        public T Find<T>(Guid id) where T : class
        {
            return Rows<T>().Find(r => Id(r) == id);
        }

        /// <summary>Adds the row, or replaces the one with its ID; an empty ID gets a new one.</summary>
        public Guid Save<T>(T row)
        {
            Guid id = Id(row);
            if (id == Guid.Empty)
            {
                id = Guid.NewGuid();
                row.GetType().GetProperty("ID").SetValue(row, id, null);
            }
            Remove<T>(id);
            Rows<T>().Add(row);
            return id;
        }

        public bool Remove<T>(Guid id)
        {
            return Rows<T>().RemoveAll(r => Id(r) == id) > 0;
        }

        /// <summary>Sets IsValid of the row; a row type without that flag is removed when made invalid.</summary>
        public bool SetState<T>(SetStateInfo state) where T : class
        {
            T row = Find<T>(state.ID);
            var isValidProperty = typeof(T).GetProperty("IsValid");
            if (row != null && isValidProperty != null)
            {
                isValidProperty.SetValue(row, state.IsValid, null);
            }
            else if (row != null && !state.IsValid)
            {
                Remove<T>(state.ID);
            }
            return row != null;
        }

        /// <summary>Whether the row's parent is the given one (null: the row is a root), or, when
        /// deep, whether any of its ancestors is.</summary>
        public bool Under<T>(T row, Guid? parent, bool? deep, Func<T, Guid?> parentOf) where T : class
        {
            Guid? up = parentOf(row);
            return up == parent || (deep == true && up != null && Find<T>(up.Value) is T above && Under(above, parent, deep, parentOf));
        }

        /// <summary>One 1-based page of the rows; a page size of 0 or less gives all of them.</summary>
        public static List<T> Page<T>(IEnumerable<T> rows, int pageIndex, int pageSize)
        {
            return pageSize > 0 ? rows.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize).ToList() : rows.ToList();
        }

        /// <summary>A new T with the values of the properties that T shares with the source.</summary>
        public static T Copy<T>(object source) where T : new()
        {
            T copy = new T();
            foreach (var p in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                p.SetValue(copy, p.GetValue(source, null), null);
            }
            return copy;
        }

        static Guid Id(object row)
        {
            return (Guid)row.GetType().GetProperty("ID").GetValue(row, null);
        }
    }
}
