using System;
using XLabs.Forms.Controls;

namespace VellaZo.PhoneBook.Controls
{
    /// <summary>
    /// Tabbed page whose CurrentPageChanged handlers take no arguments.
    /// </summary>
    public class SuperExtendedTabbedPage : ExtendedTabbedPage
    {
        public new event Action CurrentPageChanged;

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            CurrentPageChanged?.Invoke();
        }
    }
}
