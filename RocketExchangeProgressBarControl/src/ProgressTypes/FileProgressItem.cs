/*
 * One file row inside a transfer. Each setter stores its value and raises PropertyChanged with the
 * property's own name, even when the value is unchanged, and it does so on whichever thread calls
 * the setter. Action starts as the Queued name and ActionLabel starts empty until
 * ProgressItem.setFileAction fills both.
 */
using System.ComponentModel;

namespace RocketExchangeProgressBarControl.ProgressTypes
{
    /// <summary>
    /// A file of a transfer: its action (a ProgressActions name) and the action's text
    /// </summary>
    public class FileProgressItem : INotifyPropertyChanged
    {
        private string action = ProgressActions.Queued.ToString();
        private string actionLabel = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string FileName { get; set; } = string.Empty;

        public string Action
        {
            get { return action; }
            set
            {
                action = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Action)));
            }
        }

        public string ActionLabel
        {
            get { return actionLabel; }
            set
            {
                actionLabel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionLabel)));
            }
        }
    }
}
