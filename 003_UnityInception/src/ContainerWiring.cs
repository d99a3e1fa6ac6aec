/*
 * Holds one process-wide Unity container behind a lazily created singleton, registers the view
 * model and model types, and sets up interception so that intercepted property setters run a
 * notification handler. SetUp must run before these types are resolved, and TearDown disposes the
 * container.
 */
using System;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.InterceptionExtension;
using UnityInception.Handlers;
using UnityInception.Models;
using UnityInception.ViewModels;

namespace UnityInception
{
    public class ContainerWiring
    {
        private static readonly Lazy<ContainerWiring> instance = new Lazy<ContainerWiring>(() => new ContainerWiring());

        private IUnityContainer container;

        private ContainerWiring()
        {
            container = new UnityContainer();
        }

        public static ContainerWiring Instance
        {
            get { return instance.Value; }
        }

        public IUnityContainer Container
        {
            get { return container; }
        }

        public void SetUp()
        {
            container.AddNewExtension<Interception>()
                .RegisterType<MainWindowViewModel>()
                .RegisterType<DummyModel>();
           
            // Configure<Interception> reads the extension added just above, so it must come after
            // AddNewExtension. VirtualMethodInterceptor works by subclassing, so only virtual
            // members are intercepted; DummyModelProp3 and DummyProp3 are not.
            var pd = container.Configure<Interception>()
                             .SetInterceptorFor<DummyModel>(new VirtualMethodInterceptor())
                             .SetInterceptorFor<MainWindowViewModel>(new VirtualMethodInterceptor())
                             .AddPolicy("NotifyPolicy");
            
            // The "*" name pattern with the Set option matches every property setter of the
            // intercepted types.
            pd.AddMatchingRule(new PropertyMatchingRule("*", PropertyMatchingOption.Set));
            pd.AddCallHandler<NonAttributedINPCHandler>();

        }

        public void TearDown()
        {
            // The null check makes a second TearDown harmless; afterwards Container returns null.
            if (container != null)
            {
                container.Dispose();
            }
            container = null;
        }
    }
}
