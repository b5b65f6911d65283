/*
 * A WPF dialog that edits a display name through data binding. The window is its own DataContext,
 * and the setter raises PropertyChanged only when the value changes. OK sets DialogResult to true
 * and then closes the window.
 */
using System.ComponentModel;
using System.Windows;

namespace IxteNor
{
    public partial class DisplayNameWindow : Window, INotifyPropertyChanged
    {
        string _displayName;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName { get; set; }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // Raising the event only when the value differs avoids needless notifications when
                // bindings write back an unchanged value.
                if (value != _displayName)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public DisplayNameWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window shown with ShowDialog; setting it on any
            // other window throws.
            Window.GetWindow(this).DialogResult = true;
            Window.GetWindow(this).Close();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new(propertyName));
        }
    }
}
