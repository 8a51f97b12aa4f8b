using System.ComponentModel;
using System.Windows;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for InputQuery.xaml.
    /// </summary>
    public partial class InputQuery : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The equality check means PropertyChanged fires only on a real change, so assigning the
        /// same prompt again raises nothing.
        /// </summary>
        private string prompt = string.Empty;

        /// <summary>
        /// Gets or sets the text to display as a prompt to the user.
        /// </summary>
        public string Prompt
        {
            get { return prompt; }

            set
            {
                if (prompt != value)
                {
                    prompt = value;
                    OnPropertyChanged();
                }
            }
        }

        private string userText = string.Empty;

        /// <summary>
        /// Gets or sets the text that has been input by the user.
        /// </summary>
        public string UserText
        {
            get { return userText; }

            set
            {
                if (userText != value)
                {
                    userText = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="InputQuery"/> class.
        /// </summary>
        public InputQuery()
        {
            InitializeComponent();
            // Selecting before focusing means typing replaces the whole default text instead of
            // adding to it.
            UserTextBox.SelectAll();
            UserTextBox.Focus();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="InputQuery"/> class.
        /// </summary>
        /// <param name="title">The title of the window.</param>
        /// <param name="prompt">The prompt to display to the user.</param>
        /// <param name="userText">The default text to display.</param>
        public InputQuery(string title, string prompt, string userText)
        {
            InitializeComponent();

            // These are set after InitializeComponent so that the named elements exist when change
            // notifications are raised.
            Title = title;
            Prompt = prompt;
            UserText = userText;
            // This runs after UserText is assigned, so the selection is made once the default text
            // is in place.
            UserTextBox.SelectAll();
            UserTextBox.Focus();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="beginInvoke">if set to <c>true</c> use a BeginInvoke to raise the event.</param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event, invokes the event handlers synchronously on the UI thread.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="invokeMode">The invoke mode to use.</param>
        protected void OnPropertyChangedUI([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Clears all handlers from the <see cref="PropertyChanged"/> event.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            // This drops every subscriber, including ones attached from outside this class.
            PropertyChanged = null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true. WPF throws
            // if the window was opened with Show instead.
            DialogResult = true;
        }
    }
}
