using System;

namespace SeldaLor.Models
{
    internal partial class ComboUser
    {
        /// <summary>
        /// Raised by the row's remove button; the sign-in view model drops the saved account.
        /// </summary>
        public event EventHandler Removed;

        public void OnRemove()
        {
            Removed?.Invoke(this, EventArgs.Empty);
        }
    }
}
