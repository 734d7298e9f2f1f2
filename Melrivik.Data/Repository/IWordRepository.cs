/*
 * Word storage that offers all words, the words of one set, and a bulk add, with no single update
 * or delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;

namespace Melrivik.Data.Repository
{
    public interface IWordRepository
    {
        Task<List<WordEntity>> GetAll();
        Task<List<WordEntity>> GetAllById(Guid setId);
        Task<bool> Add(List<WordEntity> words);
    }
}
