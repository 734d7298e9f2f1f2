/*
 * Batch of a user's favourites, sets and folders, carried together as DTO lists.
 */
using System.Collections.Generic;
using Melrivik.Data.Models.DTO;

namespace Melrivik.Data.Models.Http
{
    public class UpdateModel
    {
        public List<FavoriteDTO> Favorites { get; set; }
        public List<SetDTO> Sets { get; set; }
        public List<FolderDTO> Folders { get; set; }
    }
}
