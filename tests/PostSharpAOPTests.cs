/*
 * Checks that the view model, through INotifyPropertyChanged, raises one event per changed
 * property with itself as sender, and none when a property is set to the value it already holds.
 */
using System.Collections.Generic;
using System.ComponentModel;
using PostSharpAOP.ViewModels;
using Xunit;

namespace Tests
{
    public class PostSharpAOPTests
    {
        [Fact]
        public void EachSetRaisesOnceWithTheViewModelAsSender()
        {
            var viewModel = new MainWindowViewModel();
            var raised = new List<string>();
            (viewModel as INotifyPropertyChanged).PropertyChanged += (sender, e) =>
            {
                // The sender is checked inside the handler, so it is tested for each event as it
                // is raised.
                Assert.Same(viewModel, sender);
                raised.Add(e.PropertyName);
            };

            viewModel.DummyProp1 = "one";
            viewModel.DummyProp2 = "two";
            viewModel.DummyProp3 = "three";

            Assert.Equal(new[] { "DummyProp1", "DummyProp2", "DummyProp3" }, raised);
            Assert.Equal("three", viewModel.DummyProp3);
        }

        [Fact]
        public void SettingTheSameValueRaisesNothing()
        {
            var viewModel = new MainWindowViewModel();
            var value = "same";
            // This first set comes before subscribing, so the count covers only the repeat with
            // the same reference.
            viewModel.DummyProp1 = value;
            var raised = 0;
            (viewModel as INotifyPropertyChanged).PropertyChanged += (sender, e) => raised++;

            viewModel.DummyProp1 = value;

            Assert.Equal(0, raised);
        }
    }
}
