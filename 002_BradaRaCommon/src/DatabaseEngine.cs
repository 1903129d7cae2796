using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace BradaRa.Common
{
    /// <summary>
    /// Access to one SQLite database through one connection, shared by the UI thread and the background threads.
    /// Each command runs under a lock; an open transaction keeps the lock until it ends, an open reader until it is closed.
    /// </summary>
    public sealed class DatabaseEngine : IDisposable
    {
        #region Fields

        private readonly object _lock = new object();
        private SQLiteConnection _connection;
        private TransactionStrategies _strategy;
        private SQLiteTransaction _transaction;

        #endregion

        #region Public methods

        /// <summary>
        /// Takes the lock and keeps it until EndTransaction, which must run on the same thread,
        /// since Monitor.Exit from another thread throws.
        /// </summary>
        public void BeginTransaction()
        {
            Monitor.Enter(_lock);
            // Monitor is reentrant, so a second call from the holding thread gets here. The lock
            // is released once before throwing so the count stays balanced.
            if (_transaction != null)
            {
                Monitor.Exit(_lock);
                throw new InvalidOperationException("A transaction is already open.");
            }

            try
            {
                _transaction = _connection.BeginTransaction();
            }
            catch
            {
                Monitor.Exit(_lock);
                throw;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _transaction?.Dispose();
                _transaction = null;
                _connection?.Dispose();
                _connection = null;
            }
        }

        public void EndTransaction(TransactionStates state)
        {
            if (_transaction == null)
            {
                // A failed commit has already ended (and rolled back) the transaction
                return;
            }

            try
            {
                if (state == TransactionStates.Commit)
                {
                    _transaction.Commit();
                }
                else
                {
                    _transaction.Rollback();
                }
            }
            finally
            {
                _transaction.Dispose();
                _transaction = null;
                Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Runs a script (one or several statements separated by ';').
        /// With the pessimistic strategy, a script run outside a transaction runs in its own transaction.
        /// </summary>
        public int Execute(string sql)
        {
            lock (_lock)
            {
                // Inside an open transaction the script joins it. Outside one, with the optimist
                // strategy, each statement commits on its own.
                if (_strategy != TransactionStrategies.Pessimistic || _transaction != null)
                {
                    using SQLiteCommand command = CreateCommand(sql);
                    return command.ExecuteNonQuery();
                }

                // Reenters the lock already held. If one statement of the script fails, the
                // earlier ones roll back with it.
                BeginTransaction();
                try
                {
                    using SQLiteCommand command = CreateCommand(sql);
                    int result = command.ExecuteNonQuery();
                    EndTransaction(TransactionStates.Commit);
                    return result;
                }
                catch
                {
                    // If the commit itself failed, the transaction is already gone and this call
                    // only returns.
                    EndTransaction(TransactionStates.Rollback);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs an INSERT and gives the ID of the new row.
        /// </summary>
        public long ExecuteInsert(string sql)
        {
            // LastInsertRowId belongs to the shared connection, so the lock covers both the insert
            // and the read. Without it, another thread's insert could come between them.
            lock (_lock)
            {
                Execute(sql);
                return _connection.LastInsertRowId;
            }
        }

        /// <summary>
        /// Puts the values in the SQL text ({0}, {1}...) as SQL literals.
        /// </summary>
        public string FormatSQL(string sql, params object[] values)
        {
            // FormatSQL(sql, null) passes a null array, which is read as one null value so that
            // {0} gives NULL. Example: ("A = {0} AND B = {1}", "O'Hara", 1.5) gives "A = 'O''Hara'
            // AND B = 1.5" in any culture.
            return string.Format(CultureInfo.InvariantCulture, sql, (values ?? new object[] { null }).Select(ToLiteral).ToArray());
        }

        /// <summary>
        /// The lock stays taken until the reader is closed: the command, disposed at once, waits for its reader.
        /// </summary>
        public SQLiteDataReader GetReader(string sql)
        {
            Monitor.Enter(_lock);
            try
            {
                SQLiteCommand command = CreateCommand(sql);
                // The lock is released when the command is really disposed, after its reader
                // closes. If ExecuteReader throws, the catch releases it instead.
                command.Disposed += (sender, e) => Monitor.Exit(_lock);
                SQLiteDataReader reader = command.ExecuteReader();
                command.Dispose();
                return reader;
            }
            catch
            {
                Monitor.Exit(_lock);
                throw;
            }
        }

        /// <summary>
        /// Opens the database file; when create is false, a missing file is an error.
        /// </summary>
        public void Open(string file, TransactionStrategies strategy, bool create)
        {
            if (!create && !File.Exists(file))
            {
                throw new FileNotFoundException("The database does not exist.", file);
            }

            _strategy = strategy;
            // SQLite enforces foreign keys only on connections that turn them on.
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
            {
                DataSource = file,
                FailIfMissing = !create,
                ForeignKeys = true,
            };

            _connection = new SQLiteConnection(builder.ToString());
            _connection.Open();
        }

        #endregion

        #region Private methods

        private SQLiteCommand CreateCommand(string sql)
        {
            return new SQLiteCommand(sql, _connection, _transaction);
        }

        private static string ToLiteral(object value)
        {
            switch (value)
            {
                case null:
                case DBNull:
                    return "NULL";
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case bool flag:
                    return flag ? "1" : "0";
                case DateTime date:
                    return date.ToDbDate().ToString(CultureInfo.InvariantCulture);
                // Enum and DateTime are IFormattable too, so their cases must come first. An enum
                // gives its number, not its name, and a ulong value above long.MaxValue throws.
                case Enum item:
                    return Convert.ToInt64(item, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IFormattable number:
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        #endregion
    }
}
