/*
 * Formats a user for a ranking list. The position becomes text, the name is joined with the level,
 * and experience gets a points label, so user "kit" at level 7 with 120 points shows "kit Lv. 7"
 * and "Punkty: 120".
 */
using Melrivik.Data.Models.DTO;
using MvvmCross.ViewModels;
using System;

namespace Melrivik.Data.Models.ViewModels
{
    public class RankingUserModel : MvxViewModel
    {
        public Guid Id { get; set; }
        public string Username { get; set; }
        public string Experience { get; set; }
        public string Position { get; set; }
        public string HexagonImage { get; set; }
        public string Frame { get; set; }
        public byte[] Image { get; set; }

        public RankingUserModel(UserDTO user, int position, string hexagonImage)
        {
            Id = user.Id;
            Position = position.ToString();
            Username = string.Format("{0} Lv. {1}", user.Username, user.Level);
            Experience = string.Format("Punkty: {0}", user.Experience);
            Image = user.Image;
            Frame = user.Frame;
            HexagonImage = hexagonImage;
        }
    }
}
