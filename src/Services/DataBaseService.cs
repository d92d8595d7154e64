/*
 * Opens one shared SQLite connection to the app's database file and creates the model tables on
 * request, then closes that connection when the service is disposed. Callers should await
 * CreateTables before touching those tables.
 */
using Architect.MobileApp.Models;
using SQLite;
using System;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services
{
    public class DataBaseService : IDisposable
    {
        public SQLiteAsyncConnection DbAsyncConnection;
        private bool _disposed = false;

        public DataBaseService()
        {
            // Create lets the first launch make the database file if it is missing.
            DbAsyncConnection = new SQLiteAsyncConnection(App.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
        }

        /// <summary>
        /// Each CreateTableAsync creates its table only if it does not already exist, so repeating
        /// this is harmless.
        /// </summary>
        public async Task CreateTables()
        {
            // init the tables
            await DbAsyncConnection.CreateTableAsync<Subscription>();
            await DbAsyncConnection.CreateTableAsync<Favorite>();
            await DbAsyncConnection.CreateTableAsync<FavoriteCompilation>();
            await DbAsyncConnection.CreateTableAsync<Compilation>();
            await DbAsyncConnection.CreateTableAsync<SearchObject>();
            await DbAsyncConnection.CreateTableAsync<SubscriptionDocument>();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Makes a second Dispose call a no-op.
            if (_disposed)
                return;

            if (disposing)
            {
                if (DbAsyncConnection != null)
                {
                    // Closes the underlying connection, then releases it.
                    DbAsyncConnection.GetConnection().Close();
                    DbAsyncConnection.GetConnection().Dispose();
                    // After disposal the public field is null, so callers must not reuse this
                    // service.
                    DbAsyncConnection = null;
                }
            }

            _disposed = true;
        }
    }
}
