/*
 * Formats one feed entry for display. It holds a ShareCommand, created on first use, that runs the
 * caller's action if one was given.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Xml.Linq;

namespace Melrivik.Data.Models.ViewModels
{
    public class FeedModel
    {
        private readonly Action _shareAction;
        private IMvxCommand _shareCommand;

        public string ImageUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public string PublishDate { get; set; }

        public FeedModel(
            string title,
            string description,
            string link,
            DateTime? publishDate,
            XElement item,
            Action shareAction)
        {
            Title = title;
            Link = link;
            // The ellipsis is always appended, so a null description becomes "...".
            Description = description + "...";
            // With no date given, the current local time is used. Day, month, hour and minute are
            // padded to two digits on a 24-hour clock, so 9:07 shows as 09:07.
            var date = publishDate.HasValue ? publishDate.Value : DateTime.Now;
            PublishDate = $"{date.Day:00}.{date.Month:00}.{date.Year} {date.Hour:00}:{date.Minute:00}";

            if (item != null)
            {
                ImageUrl = item.Attribute("url") != null ? item.Attribute("url").Value : string.Empty;
            }

            _shareAction = shareAction;
        }

        public IMvxCommand ShareCommand => _shareCommand ?? (_shareCommand = new MvxCommand(() =>
        {
            _shareAction?.Invoke();
        }));
    }
}
