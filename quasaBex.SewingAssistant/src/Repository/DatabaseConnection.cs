/*
 * Opens the app's SQLite database at Constants.DatabasePath as a sqlite-net async connection and
 * exposes it for repositories to query; disposal closes it once.
 */
using quasaBex.SewingAssistant.Interfaces;
using SQLite;
using System;
using System.Threading.Tasks;

namespace quasaBex.SewingAssistant.Repository

{
    public class DatabaseConnection : IDatabaseConnection, IDisposable
    {
        public SQLiteAsyncConnection Connection { get; set; }
        private bool _disposed;

        public DatabaseConnection()
        {
            Connection = new SQLiteAsyncConnection(Constants.DatabasePath, true);
        }

        public async Task DisposeAsync()
        {
            if (_disposed)
            {
                return;
            }

            if (Connection != null)
            {
                await Connection.CloseAsync().ConfigureAwait(false);
            }
            _disposed = true;
        }

        public void Dispose()
        {
            // Blocks on DisposeAsync. The ConfigureAwait(false) there means the close does not
            // need the caller's context to resume, and _disposed makes repeated calls return
            // early.
            DisposeAsync().GetAwaiter().GetResult();
            GC.SuppressFinalize(this);
        }
    }
}
