/*
 * Turns a CategoryEntity into a list row: Id and Name are copied, Icon comes from the entity's
 * Image, and the set count goes into a fixed Polish label, so 4 gives "Ilość zestawów: 4".
 */
using Melrivik.Data.Models.Entities;
using MvvmCross.ViewModels;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    public class CategoryModel : MvxViewModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string SetsCountText { get; set; }

        public CategoryModel(CategoryEntity category)
        {
            Id = category.Id;
            Name = category.Name;
            Icon = category.Image;
            SetsCountText = $"Ilość zestawów: {category.SetsCount}";
        }

        public CategoryModel() { }
    }
}
