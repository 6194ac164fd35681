using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace DeepSeekDeploy.DataDB.DataAccess
{
    /// <summary>
    /// The CRUD members both repositories share; a null transaction runs the call on its own.
    /// </summary>
    public interface IRepositoryConversation<T> where T : class
    {
        Task<long> InsertEntityAsync(T entity, DbTransaction? transaction = null);
        Task<T?> GetByIdAsync(long id);
        Task<List<T>> GetAllAsync();
        Task<bool> UpdateAsync(T entity, DbTransaction? transaction = null);
        Task<bool> DeleteAsync(long id, DbTransaction? transaction = null);
    }
}
