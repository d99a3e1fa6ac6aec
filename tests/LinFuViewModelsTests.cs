/*
 * Checks which view-model property sets raise PropertyChanged: DummyProp1 and DummyProp2 raise
 * with their own names in set order, while a set before subscribing, a set of DummyProp3 or a set
 * after IsInterceptionEnabled turns false raises nothing, and each value still reads back.
 */
using System.Collections.Generic;
using LinFu.ViewModels;
using Xunit;

namespace Tests
{
    public class LinFuViewModelsTests
    {
        [Fact]
        public void MarkedPropertiesRaisePropertyChangedWithTheirNames()
        {
            var viewModel = new MainWindowViewModel();
            var raised = new List<string>();
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            viewModel.DummyProp1 = "one";
            viewModel.DummyProp2 = "two";

            Assert.Equal(new[] { "DummyProp1", "DummyProp2" }, raised);
            Assert.Equal("one", viewModel.DummyProp1);
            Assert.Equal("two", viewModel.DummyProp2);
        }

        [Fact]
        public void UnmarkedPropertyNoSubscriberAndInterceptionOffRaiseNothing()
        {
            var viewModel = new MainWindowViewModel();
            // This runs before the handler is attached, so no event from it is recorded and only
            // the later sets count.
            viewModel.DummyProp1 = "before anyone subscribed";
            var raised = new List<string>();
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            viewModel.DummyProp3 = "three";
            viewModel.IsInterceptionEnabled = false;
            viewModel.DummyProp1 = "one";

            Assert.Empty(raised);
            Assert.Equal("three", viewModel.DummyProp3);
            Assert.Equal("one", viewModel.DummyProp1);
        }
    }
}
