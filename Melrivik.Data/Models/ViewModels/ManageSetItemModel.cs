/*
 * One row type for the set-management list, holding either a folder or a set depending on the
 * constructor used. IsFolder tells the two apart, and only the matching group of fields is filled.
 */
using Melrivik.Data.Models.Entities;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivik.Data.Models.ViewModels
{
    public class ManageSetItemModel : MvxViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FolderDescription { get; set; }
        public string SetDescription { get; set; }
        public DateTime CreatedDate { get; set; }
        public UserSetModel Set { get; set; }

        //entities
        public SetEntity SetEntity { get; set; }
        public FolderEntity Folder { get; set; }

        //folder
        public bool IsFolder { get; set; }
        public List<UserSetModel> FolderSets { get; set; }

        //folder
        public ManageSetItemModel(FolderEntity folder)
        {
            Id = folder.Id;
            Name = folder.Name;
            CreatedDate = folder.CreatedDate;
            IsFolder = true;
            // Each set in the folder is wrapped in a UserSetModel and the description counts them,
            // so a folder with 3 sets reads "Liczba zestawów: 3".
            FolderSets = folder.Sets.Select(x => new UserSetModel(x)).ToList();
            FolderDescription = $"Liczba zestawów: {FolderSets.Count}";
            Folder = folder;
        }

        //set
        public ManageSetItemModel(SetEntity set)
        {
            Id = set.Id;
            Name = set.Name;
            CreatedDate = set.CreatedDate;
            Set = new UserSetModel(set);
            SetEntity = set;
            SetDescription = $"Liczba słówek: {set.Words.Count}";
        }

        /// <summary>
        /// Leaves IsFolder false and every reference field null.
        /// </summary>
        public ManageSetItemModel() { }
    }
}
