using quasaBex.SewingAssistant.Models;
using System.Threading.Tasks;

namespace quasaBex.SewingAssistant.Interfaces
{
    /// <summary>
    /// ITableVersions interface contains the signature of all methods needed to perform Add, Update, Delete and Get
    /// </summary>
    public interface ITableVersionsRepository
    {
        /// <summary>
        /// Gets all database version details
        /// </summary>
        /// <returns>Task <List<TableVersion>> Gets the list of all table versions.</returns>
        Task<List<TableVersion>> GetAll();
        /// <summary>
        /// Gets table details by using table name
        /// </summary>
        /// <returns>Task <TableVersion> value of Table , Null if there is no Table record present</returns>
        Task<TableVersion> GetByTableName(string tableName);
        /// <summary>
        /// Adds a new Table
        /// </summary>
        /// <param name="version"></param>
        /// <returns>Task<int> value</returns>
        Task<int> AddTableVersion(TableVersion version);
        /// <summary>
        /// Updates the Table details
        /// </summary>
        /// <param name="version"></param>
        /// <returns>Task<int> value</returns>
        Task<int> UpdateTableVersion(TableVersion version);
        /// <summary>
        /// Deletes the Table .
        /// </summary>
        /// <param name="version"></param>
        /// <returns>Task<int> value</returns>
        Task<int> DeleteTableVersion(TableVersion version);
    }
}
