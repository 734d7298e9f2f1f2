// Replacement of MvvmCross (IoC part): container with singletons, lazy singletons, types and constructor injection; written from the callers in this repo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider => MvxIoCProvider.Instance;
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, object theObject);
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        void RegisterType<TType>() where TType : class;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType(Type tFrom, Type tTo);
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        object IoCConstruct(Type type);
        T IoCConstruct<T>() where T : class;
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        /// <summary>
        /// Instance holds a container before any setup has run, and Initialize always replaces it
        /// with an empty one, dropping earlier registrations; in MvvmCross there is no provider
        /// until Initialize runs, and a second Initialize returns the provider already made.
        /// </summary>
        public static IMvxIoCProvider Instance { get; private set; } = new MvxIoCProvider();

        /// <summary>Replaces the container with a fresh, empty one (setup and tests).</summary>
        public static IMvxIoCProvider Initialize() => Instance = new MvxIoCProvider();

        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        private void Register(Type type, Func<object> resolver)
        {
            lock (_resolvers) _resolvers[type] = resolver;
        }

        private Func<object> Find(Type type)
        {
            lock (_resolvers) return _resolvers.TryGetValue(type, out var resolver) ? resolver : null;
        }

        private static Func<object> Lazily(Func<object> create)
        {
            object instance = null;
            var gate = new object();
            return () =>
            {
                lock (gate) return instance ??= create();
            };
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            // An unregistered type throws InvalidOperationException in this stub, whereas
            // MvvmCross throws its own MvxIoCResolveException.
            var resolver = Find(type) ?? throw new InvalidOperationException($"Failed to resolve type {type.FullName}");
            return resolver();
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type) => Find(type) != null;

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var resolver = Find(typeof(T));
            resolved = (T)resolver?.Invoke();
            return resolver != null;
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class => RegisterSingleton(typeof(TInterface), theObject);

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class => RegisterSingleton(typeof(TInterface), () => theConstructor());

        public void RegisterSingleton(Type tInterface, object theObject) => Register(tInterface, () => theObject);

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor) => Register(tInterface, Lazily(theConstructor));

        public void RegisterType<TType>() where TType : class => RegisterType(typeof(TType), typeof(TType));

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType(Type tFrom, Type tTo) => Register(tFrom, () => IoCConstruct(tTo));

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>Uses the public constructor with the most parameters that can all be resolved (or have defaults).</summary>
        public object IoCConstruct(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                    continue;
                var args = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
                try
                {
                    return constructor.Invoke(args);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
            throw new InvalidOperationException($"Failed to construct {type.FullName}: no constructor whose parameters can all be resolved");
        }
    }

    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    public static class MvxTypeExtensions
    {
        /// <summary>Non-abstract, non-generic classes of the assembly with a public constructor.</summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
            => assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructors().Any());

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
            => types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        /// <summary>One lazily built instance per implementation type, shared by all its interfaces.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var pair in pairs)
            {
                object instance = null;
                var gate = new object();
                var type = pair.ImplementationType;
                Func<object> create = () => { lock (gate) return instance ??= ioc.IoCConstruct(type); };
                foreach (var serviceType in pair.ServiceTypes)
                    ioc.RegisterSingleton(serviceType, create);
            }
        }
    }
}
