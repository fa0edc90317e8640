using System.ComponentModel;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The send SMS window: the number to text and the message. The number can be set after the
    /// window is shown (from the contacts menu), so both tell the bindings when they change.
    /// </summary>
    public class SMSMessageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _ToNumber = "";
        private string _Message = "";

        public string ToNumber
        {
            get { return _ToNumber; }
            set { _ToNumber = value ?? ""; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ToNumber))); }
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message))); }
        }
    }
}
