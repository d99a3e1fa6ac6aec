/*
 * Builds the shared Unity container wiring when the application starts and tears it down on exit,
 * so the container lives for the whole application run.
 */
using System.Windows;
using Microsoft.Practices.Unity;

namespace UnityInception
{
    public partial class App : Application
    {
        private ContainerWiring containerWiring;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            this.containerWiring = ContainerWiring.Instance;
            this.containerWiring.SetUp();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            this.containerWiring.TearDown();
        }
    }
}
