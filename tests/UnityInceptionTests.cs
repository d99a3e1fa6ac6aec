/*
 * Drives the Unity wiring through one full cycle and records every PropertyChanged event from the
 * resolved view model and from its DummyModel. The exact sequence and number of events is
 * asserted, and the test then checks that TearDown releases the container.
 */
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using UnityInception;
using UnityInception.ViewModels;
using Xunit;

namespace Tests
{
    public class UnityInceptionTests
    {
        /// <summary>
        /// ContainerWiring is a process-wide singleton that TearDown ends for good, so this runs
        /// the app's own sequence once: SetUp, what MainWindow resolves and sets, then TearDown.
        /// </summary>
        [Fact]
        public void ContainerWiringInterceptsTheViewModelAndItsModelThenTearsDown()
        {
            ContainerWiring.Instance.SetUp();
            var viewModel = ContainerWiring.Instance.Container.Resolve<MainWindowViewModel>();
            var raised = new List<string>();
            // Each event is tagged by its sender, so an event from any other object shows up as
            // Other. and breaks the expected list.
            viewModel.PropertyChanged += (sender, e) => raised.Add((sender == viewModel ? "ViewModel." : "Other.") + e.PropertyName);
            viewModel.DummyModel.PropertyChanged += (sender, e) => raised.Add((sender == viewModel.DummyModel ? "Model." : "Other.") + e.PropertyName);

            viewModel.DummyProp1 = "one";
            viewModel.DummyProp2 = "two";
            viewModel.DummyProp3 = "three";
            viewModel.DummyModel.DummyModelProp1 = "one";
            viewModel.DummyModel.DummyModelProp2 = "two";
            viewModel.DummyModel.DummyModelProp3 = "three";

            // DummyProp1 and DummyProp2 each raise twice on the view model, and the model's first
            // two properties raise once each. DummyProp3 and DummyModelProp3 raise nothing.
            Assert.Equal(new[]
            {
                "ViewModel.DummyProp1", "ViewModel.DummyProp1",
                "ViewModel.DummyProp2", "ViewModel.DummyProp2",
                "Model.DummyModelProp1", "Model.DummyModelProp2"
            }, raised);
            Assert.Equal("one", viewModel.DummyProp1);
            Assert.Equal("two", viewModel.DummyModel.DummyModelProp2);

            ContainerWiring.Instance.TearDown();
            // TearDown leaves Container null rather than an emptied container.
            Assert.Null(ContainerWiring.Instance.Container);
        }
    }
}
