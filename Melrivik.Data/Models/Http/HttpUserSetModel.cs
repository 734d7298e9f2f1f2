/*
 * Summary of a set as exchanged over HTTP: id, owner as a nested UserDTO, name, creation time and
 * word count.
 */
using System;
using Melrivik.Data.Models.DTO;

namespace Melrivik.Data.Models.Http
{
    public class HttpUserSetModel
    {
        public Guid Id { get; set; }
        public UserDTO User { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public int WordsCount { get; set; }
    }
}
