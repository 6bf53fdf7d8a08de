using VellaZo.PhoneBook.Data.Models.Contacts;

namespace VellaZo.PhoneBook.ViewModels
{
    /// <summary>
    /// The signed-in user.
    /// </summary>
    public class UserModel : BaseViewModel
    {
        private long? _userId;

        public static UserModel Current { get; internal set; } = new UserModel();

        /// <summary>
        /// The user's person ID; read from the "CurrentUserId" setting until it is set.
        /// </summary>
        public long UserId
        {
            get
            {
                long id;
                if (_userId.HasValue)
                    return _userId.Value;
                long.TryParse(App.Instance.Svc.GetSetting("CurrentUserId"), out id);
                return id;
            }
            set
            {
                _userId = value;
                NotifyPropertyChanged(() => UserId);
                NotifyPropertyChanged(() => AsPerson);
            }
        }

        /// <summary>
        /// The user's own entry in the directory, with their team; null while it is not on the device.
        /// </summary>
        public Person AsPerson
        {
            get { return App.Instance.Svc.GetPerson(UserId); }
        }
    }
}
