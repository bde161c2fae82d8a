/*
 * View model with the observable list of progress rows and an IsCompleted flag that starts true.
 * The list reports its own changes, and the flag raises PropertyChanged itself.
 */
using RocketExchangeProgressBarControl.ProgressTypes;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RocketExchangeProgressBarControl.ViewModel
{
    public class ProgressViewModel : INotifyPropertyChanged
    {
        private bool isCompleted = true;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ObservableCollection<ProgressItem> ProgressList { get; } = new ObservableCollection<ProgressItem>();

        /// <summary>
        /// No transfer is listed
        /// </summary>
        public bool IsCompleted
        {
            get { return isCompleted; }
            set
            {
                // Raises the event on every set, even when the value is unchanged.
                isCompleted = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCompleted)));
            }
        }
    }
}
