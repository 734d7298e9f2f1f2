/*
 * Builds a row for a set in a category list. The word count goes into a label, Icon comes from the
 * optional category icon (an empty string by default), and NextIcon is "ic_lock" when isLocked is
 * true and "ic_next" otherwise.
 */
using Melrivik.Data.Models.Entities;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    public class SetModel
    {
        public Guid Id { get; set; }
        public Guid CategoryId { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string NextIcon { get; set; }
        public string WordsCountText { get; set; }
        public bool IsLocked { get; set; }
        public DateTime CreatedDate { get; set; }

        public SetModel(SetEntity set, bool isLocked, string categoryIcon = "")
        {
            Id = set.Id;
            CategoryId = set.CategoryId;
            Icon = categoryIcon;
            Name = set.Name;
            WordsCountText = $"Liczba słówek: {set.WordsCount}";
            CreatedDate = set.CreatedDate;
            IsLocked = isLocked;
            NextIcon = isLocked ? "ic_lock" : "ic_next";
        }

        public SetModel() { }
    }
}
