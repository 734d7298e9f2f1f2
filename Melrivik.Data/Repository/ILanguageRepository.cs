/*
 * Exposes only an update for a language row.
 */
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;

namespace Melrivik.Data.Repository
{
    public interface ILanguageRepository
    {
        Task<bool> Update(LanguageEntity language);
    }
}
