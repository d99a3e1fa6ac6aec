/*
 * Creates the view model, makes it the window's binding source and subscribes to its
 * PropertyChanged, which the view model gets only from the INPC aspect, hence the interface cast.
 */
using System.ComponentModel;
using System.Windows;
using PostSharpAOP.ViewModels;

namespace PostSharpAOP
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            var mainWindowViewModel = new MainWindowViewModel();
            DataContext = mainWindowViewModel;
            (mainWindowViewModel as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(MainWindowViewModel_PropertyChanged);
        }

        /// <summary>
        /// Shows a message box naming the changed property for each notification the view model
        /// raises.
        /// </summary>
        void MainWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var note = "Note as we are using an PostSharp, we simply not even have to have virtual properties in our MainWindowViewModel";
            
            MessageBox.Show(string.Format("{0} property changed in MainWindowViewModel\r\n\r\n{1}", e.PropertyName, note));
        }
    }
}
