/*
 * Resolves the view model from the shared container and makes it the window's data context. It
 * then shows a message box for each property change of the view model and of its DummyModel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Practices.Unity;
using UnityInception.Models;
using UnityInception.ViewModels;

namespace UnityInception
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Resolving through the container, rather than with new, yields the intercepting
            // subclass, so SetUp must already have run.
            var vm = ContainerWiring.Instance.Container.Resolve<MainWindowViewModel>();
            DataContext = vm;
            vm.PropertyChanged += MainWindowViewModel_PropertyChanged;
            vm.DummyModel.PropertyChanged += DummyModel_PropertyChanged;
        }

        void MainWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For DummyProp1 and DummyProp2, both the attribute handler and the policy handler
            // fire, so each set shows this box twice.
            var note = string.Format("Note as we are using an HandlerAttribute and a blanket PolicyDefinition {0}" +
                                         " of * we will get 2 * INPC events for MainWindowViewModel, But I am keeping this in to show you the options", Environment.NewLine);
            MessageBox.Show(string.Format("{0} property changed in MainWindowViewModel{1}{1}{2}"
                                            , e.PropertyName
                                            , Environment.NewLine
                                            , note));
        }

        void DummyModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MessageBox.Show(string.Format("{0} property changed in DummyModel", e.PropertyName));
        }
    }
}
