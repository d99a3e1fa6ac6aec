// Stand-in for the Unity container (Microsoft.Practices.Unity 2.x to 4.x), which the package
// registry does not serve: only the members that 003 calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity.InterceptionExtension;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer : IDisposable
    {
        IUnityContainer AddNewExtension<TExtension>() where TExtension : UnityContainerExtension, new();

        TConfigurator Configure<TConfigurator>();

        IUnityContainer RegisterType<T>();

        T Resolve<T>();
    }

    public abstract class UnityContainerExtension
    {
        public IUnityContainer Container { get; internal set; }
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly List<UnityContainerExtension> extensions = new List<UnityContainerExtension>();

        public IUnityContainer AddNewExtension<TExtension>() where TExtension : UnityContainerExtension, new()
        {
            extensions.Add(new TExtension { Container = this });
            return this;
        }

        public TConfigurator Configure<TConfigurator>()
        {
            return extensions.OfType<TConfigurator>().First();
        }

        /// <summary>
        /// A type registered to itself with no lifetime resolves as any concrete type does, to a
        /// new instance each time, so there is nothing to record.
        /// </summary>
        public IUnityContainer RegisterType<T>()
        {
            return this;
        }

        /// <summary>
        /// A new instance of T, or of the subclass that Interception generates when T has an
        /// interceptor.
        /// </summary>
        public T Resolve<T>()
        {
            var type = typeof(T);
            foreach (var interception in extensions.OfType<Interception>())
                type = interception.GetInterceptingType(type);
            return (T)Activator.CreateInstance(type);
        }

        /// <summary>Releases the extensions, and with them the policies and generated types.</summary>
        public void Dispose()
        {
            extensions.Clear();
        }
    }
}
