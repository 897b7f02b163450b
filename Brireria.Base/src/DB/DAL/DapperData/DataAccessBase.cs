using System.IO;
using System.Reflection;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Brireria.Base.DB.DAL.DapperData
{
    /// <summary>
    /// Dapper access to the program's one SQLite database under Config.CommonFolderHelper's root.
    /// TEntity maps to the table named after it without the "Entity" suffix, keyed by its Uuid
    /// column. Before first use, the schema scripts (embedded *.sql resources) of the entity's
    /// assembly run once, so each assembly ships its own CREATE TABLE IF NOT EXISTS statements.
    /// </summary>
    public abstract class DataAccessBase<TEntity> where TEntity : class, new()
    {
        private static readonly string TableName = typeof(TEntity).Name.EndsWith("Entity") ? typeof(TEntity).Name[..^6] : typeof(TEntity).Name;
        private static readonly string[] Columns = typeof(TEntity).GetProperties().Where(p => p.CanRead && p.CanWrite).Select(p => p.Name).ToArray();

        public IEnumerable<T> QueryBySql<T>(string sql, object? param = null)
        {
            using var connection = SqliteDatabase.Open(typeof(TEntity).Assembly);
            return connection.Query<T>(sql, param).ToList();
        }

        /// <summary>
        /// Runs a write under the one process-wide writer lock; returns the rows affected.
        /// </summary>
        public int ExecuteWriteSql(string sql, object? param = null)
        {
            lock (SqliteDatabase.WriteLock)
            {
                using var connection = SqliteDatabase.Open(typeof(TEntity).Assembly);
                return connection.Execute(sql, param);
            }
        }

        public List<TEntity> QueryAll()
        {
            return QueryBySql<TEntity>($"SELECT * FROM \"{TableName}\";").ToList();
        }

        public TEntity? QueryByUuid(string uuid)
        {
            return QueryBySql<TEntity>($"SELECT * FROM \"{TableName}\" WHERE Uuid = @Uuid;", new { Uuid = uuid }).FirstOrDefault();
        }

        public bool Insert(TEntity entity)
        {
            var names = string.Join(", ", Columns.Select(c => $"\"{c}\""));
            var values = string.Join(", ", Columns.Select(c => "@" + c));
            return ExecuteWriteSql($"INSERT INTO \"{TableName}\" ({names}) VALUES ({values});", entity) > 0;
        }

        /// <summary>
        /// Writes every column of the row with the entity's Uuid; false when no such row exists.
        /// </summary>
        public bool Update(TEntity entity)
        {
            var sets = string.Join(", ", Columns.Where(c => c != "Uuid").Select(c => $"\"{c}\" = @{c}"));
            return ExecuteWriteSql($"UPDATE \"{TableName}\" SET {sets} WHERE Uuid = @Uuid;", entity) > 0;
        }

        public bool Delete(string uuid)
        {
            return ExecuteWriteSql($"DELETE FROM \"{TableName}\" WHERE Uuid = @Uuid;", new { Uuid = uuid }) > 0;
        }
    }

    /// <summary>
    /// Opens the database file and applies each assembly's schema once per file.
    /// </summary>
    internal static class SqliteDatabase
    {
        internal static readonly object WriteLock = new object();
        private static readonly HashSet<string> Prepared = new HashSet<string>();

        internal static SqliteConnection Open(Assembly schemaOwner)
        {
            var folder = Path.Combine(global::Config.CommonFolderHelper.RootPath, "Database");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "Brireria.db");
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
            connection.Open();
            var key = path + "|" + schemaOwner.FullName;
            lock (Prepared)
            {
                if (!Prepared.Contains(key))
                {
                    foreach (var name in schemaOwner.GetManifestResourceNames().Where(n => n.EndsWith(".sql")))
                    {
                        using var reader = new StreamReader(schemaOwner.GetManifestResourceStream(name)!);
                        connection.Execute(reader.ReadToEnd());
                    }
                    Prepared.Add(key);
                }
            }
            return connection;
        }
    }
}
