// Stand-in for Akavache.Sqlite3.Internal (Akavache's own copy of sqlite-net): a table connection over the served sqlite-net-pcl.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Akavache.Sqlite3.Internal
{
    /// <summary>
    /// A thin wrapper over sqlite-net. It builds table and upsert SQL from a type's readable and
    /// writable properties, mapping numbers to float or integer and everything else to varchar
    /// after unwrapping nullables. It rethrows sqlite-net errors as its own SQLiteException,
    /// keeping the original as the inner exception.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class SQLiteConnection : IDisposable
    {
        private readonly SQLite.SQLiteConnection connection;

        public SQLiteConnection(string databasePath)
        {
            connection = new SQLite.SQLiteConnection(databasePath);
        }

        public int CreateTable<T>()
        {
            var columns = Columns(typeof(T)).Select(p => $"\"{p.Name}\" {SqlType(p.PropertyType)}"
                + (p.GetCustomAttribute<PrimaryKeyAttribute>() != null ? " PRIMARY KEY NOT NULL" : string.Empty));
            return Run(() => connection.Execute($"CREATE TABLE IF NOT EXISTS \"{typeof(T).Name}\" ({string.Join(", ", columns)})"));
        }

        public int InsertOrReplace(object obj)
        {
            var columns = Columns(obj.GetType());
            var sql = $"INSERT OR REPLACE INTO \"{obj.GetType().Name}\" ({string.Join(", ", columns.Select(p => $"\"{p.Name}\""))}) "
                + $"VALUES ({string.Join(", ", columns.Select(p => "?"))})";
            return Run(() => connection.Execute(sql, columns.Select(p => p.GetValue(obj)).ToArray()));
        }

        public List<T> Query<T>(string query, params object[] args) where T : new() => Run(() => connection.Query<T>(query, args));

        public void Dispose() => connection.Dispose();

        private static List<PropertyInfo> Columns(Type type) => type.GetProperties().Where(p => p.CanRead && p.CanWrite).ToList();

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                return "float";
            }

            return type == typeof(int) || type == typeof(long) || type == typeof(bool) || type.IsEnum ? "integer" : "varchar";
        }

        private static TResult Run<TResult>(Func<TResult> work)
        {
            try
            {
                return work();
            }
            catch (SQLite.SQLiteException e)
            {
                throw new SQLiteException(e.Message, e);
            }
        }
    }
}
