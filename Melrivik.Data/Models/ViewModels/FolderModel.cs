/*
 * Presents a folder as a ManageSetItemModel row. Neither constructor sets IsFolder or FolderSets,
 * and the id-and-name constructor leaves CreatedDate at its default.
 */
using Melrivik.Data.Models.Entities;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    public class FolderModel : ManageSetItemModel
    {
        public FolderModel(FolderEntity folder)
        {
            Id = folder.Id;
            Name = folder.Name;
            CreatedDate = folder.CreatedDate;
        }

        public FolderModel(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public FolderModel() { }
    };
}
