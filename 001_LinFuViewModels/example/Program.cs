using System;
using LinFu.ViewModels;

namespace LinFu.Example
{
    /// <summary>
    /// 001 has no window: this sets each property of the woven view model and prints every
    /// notification it raises.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var viewModel = new MainWindowViewModel();
            viewModel.PropertyChanged += (sender, e) => Console.WriteLine("{0} property changed in MainWindowViewModel", e.PropertyName);

            Console.WriteLine("Setting DummyProp1 (marked [INPC])");
            viewModel.DummyProp1 = "one";
            Console.WriteLine("Setting DummyProp2 (marked [INPC])");
            viewModel.DummyProp2 = "two";
            Console.WriteLine("Setting DummyProp3 (unmarked)");
            viewModel.DummyProp3 = "three";
        }
    }
}
