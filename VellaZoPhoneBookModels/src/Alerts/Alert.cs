using System;

namespace VellaZo.PhoneBook.Data.Models.Alerts
{
    public class Alert
    {
        public long ID { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime CreateDate { get; set; }
        public bool IsNew { get; set; }
    }
}
