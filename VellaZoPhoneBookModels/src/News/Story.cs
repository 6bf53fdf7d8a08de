using System;

namespace VellaZo.PhoneBook.Data.Models.News
{
    public class Story
    {
        public long ID { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string URL { get; set; }
        public string Content { get; set; }
        public string PictureURL { get; set; }
        public bool IsNew { get; set; }
        public long TotalNumberOfViews { get; set; }
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// How long ago the story was published, e.g. "3 days ago".
        /// </summary>
        public string AgeText
        {
            get
            {
                var age = DateTime.Now - CreateDate;
                if (age.TotalDays >= 1)
                    return string.Format("{0} day{1} ago", (int)age.TotalDays, (int)age.TotalDays == 1 ? "" : "s");
                if (age.TotalHours >= 1)
                    return string.Format("{0} hour{1} ago", (int)age.TotalHours, (int)age.TotalHours == 1 ? "" : "s");
                return "Just now";
            }
        }
    }
}
