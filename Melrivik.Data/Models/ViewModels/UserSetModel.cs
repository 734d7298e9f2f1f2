/*
 * List item for a word set, built either from a local SetEntity or from an HttpUserSetModel. Both
 * constructors set a description made of a Polish label followed by the word count.
 */
using System;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Models.Http;

namespace Melrivik.Data.Models.ViewModels
{
    public class UserSetModel : ManageSetItemModel
    {
        public Guid? FolderId { get; set; }
        public string OwnerName { get; set; }
        public byte[] OwnerImage { get; set; }
        public string OwnerFrame { get; set; }
        public string CreatedDateText { get; set; }

        /// <summary>
        /// Keeps the source SetEntity and the raw CreatedDate, but leaves CreatedDateText and the
        /// owner fields unset.
        /// </summary>
        public UserSetModel(SetEntity set)
        {
            Id = set.Id;
            Name = set.Name;
            CreatedDate = set.CreatedDate;
            FolderId = set.FolderId;
            SetEntity = set;
            SetDescription = $"Liczba słówek: {set.WordsCount}";
        }

        /// <summary>
        /// Formats the date with ToShortDateString, so the text follows the current culture.
        /// Requires set.User to be non-null.
        /// </summary>
        public UserSetModel(HttpUserSetModel set)
        {
            Id = set.Id;
            Name = set.Name;
            CreatedDateText = set.CreatedDate.ToShortDateString();
            OwnerName = set.User.Username;
            OwnerImage = set.User.Image;
            OwnerFrame = set.User.Frame;
            SetDescription = $"Liczba słówek: {set.WordsCount}";
        }

        public UserSetModel()
        {
            
        }
    }
}
