/*
 * Exposes a SQLite connection through a get-only property for data access.
 */
using SQLite;

namespace Melrivik.Core.Services.Interfaces
{
    public interface IDatabaseService
    {
        SQLiteConnection Connection { get; }
    }
}
