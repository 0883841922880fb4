using SQLite;

namespace quasaBex.SewingAssistant.Interfaces
{
    /// <summary>
    /// IDatabaseConnection interface contains SQLiteAsyncConnection
    /// </summary>
    public interface IDatabaseConnection
    {
        /// <summary>
        /// Gets and sets the value of SQLiteAsyncConnection
        /// </summary>
        SQLiteAsyncConnection Connection { get; set; }
    }
}
