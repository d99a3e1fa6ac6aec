/*
 * View model exposing INotifyPropertyChanged and LinFu AOP's IModifiableType members; DummyProp1
 * and DummyProp2 are marked with INPC, DummyProp3 is not. The constructor registers each instance
 * with InstanceRegistry, and RaisePropertyChanged is the one place PropertyChanged is raised.
 */
using LinFu.AOP.Interfaces;
using System.ComponentModel;

namespace LinFu.ViewModels
{
    public class MainWindowViewModel : IModifiableType, INotifyPropertyChanged
    {
        public MainWindowViewModel()
        {
            // This is required to initialize the underlying proxy
            // This is an artifact of the current AOP framework
            InstanceRegistry.InitializeInstance(this);
        }

        #region DummyProp1 implementation

        [INPC]
        public string DummyProp1
        {
            get; set;
        }

        #endregion

        #region DummyProp2 implementation

        private string _dummyProp2;

        [INPC]
        public string DummyProp2
        {
            get { return _dummyProp2; }
            set { _dummyProp2 = value; }
        }

        #endregion

        #region DummyProp3 implementation

        private string _dummyProp3;

        /// <summary>
        /// Carries no INPC attribute, unlike the two properties above.
        /// </summary>
        public string DummyProp3
        {
            get { return _dummyProp3; }
            set { _dummyProp3 = value; }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed; otherwise sends this instance as sender with
        /// the given name, such as "DummyProp2".
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public virtual IAroundInvokeProvider AroundInvokeProvider { get; set; }

        public virtual IMethodReplacementProvider MethodReplacementProvider { get; set; }

        public virtual bool IsInterceptionEnabled { get; set; }
    }
}
