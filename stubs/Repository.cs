// Stand-in for the maker's repository layer: one SQLite connection a RepositoryContext, on its thread, and rows mapped onto classes by column name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using Fenlalio.CommonLibrary.Common;
using Microsoft.Data.Sqlite;

namespace Fenlalio.CommonLibrary.EntitiesBase.Helpers
{
    public class RepositoryContext : IDisposable
    {
        [ThreadStatic]
        private static SqliteConnection current;

        public RepositoryContext()
        {
            current = new SqliteConnection(CommonSettings.ConnectionString);
            current.Open();
        }

        public void Dispose()
        {
            current.Dispose();
            current = null;
        }

        /// <summary>
        /// Runs a statement on the current context's connection; values is a
        /// RepositoryParameterCollection or an object whose properties are bound by name.
        /// </summary>
        internal static int Execute(string sql, object values)
        {
            using (var command = NewCommand(sql, values))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs a query and maps each row onto a new item of the list; columns with no property
        /// of the same name are left out.
        /// </summary>
        internal static TList Query<TList>(string sql, object values) where TList : IList, new()
        {
            var list = new TList();
            var itemType = typeof(TList).GetGenericArguments()[0];
            using (var command = NewCommand(sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = Activator.CreateInstance(itemType);
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var property = itemType.GetProperty(reader.GetName(i));
                        if (property != null && !reader.IsDBNull(i))
                            property.SetValue(item, ConvertTo(reader.GetValue(i), property.PropertyType));
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (type != typeof(string) && value is string text)
                return JsonSerializer.Deserialize(text, type);
            return Convert.ChangeType(value, type);
        }

        private static SqliteCommand NewCommand(string sql, object values)
        {
            var command = current.CreateCommand();
            command.CommandText = sql;
            var named = values as IDictionary<string, object>
                ?? values.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(values));
            foreach (var pair in named)
                command.Parameters.AddWithValue("@" + pair.Key, pair.Value ?? DBNull.Value);
            return command;
        }
    }

    public class RepositoryParameterCollection : Dictionary<string, object>
    {
        public void AddInParameter(string name, DbType type, object value)
        {
            Add(name, value);
        }
    }
}
