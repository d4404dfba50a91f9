// Stand-in for FreshMvvm's FreshIOC and IFreshIOC: a small container that keeps registrations by
// (type, name), hands out registered instances and singletons, and builds unregistered classes
// (the page models) by constructor injection of what is registered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshMvvm
{
    public interface IFreshIOC
    {
        void Register<RegisterType>(RegisterType instance) where RegisterType : class;
        void Register<RegisterType>(RegisterType instance, string name) where RegisterType : class;
        void Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType;
        ResolveType Resolve<ResolveType>() where ResolveType : class;
        ResolveType Resolve<ResolveType>(string name) where ResolveType : class;
        void Unregister<RegisterType>(string name);
    }

    public static class FreshIOC
    {
        public static IFreshIOC Container { get; } = new FreshIOCContainer();
    }

    internal sealed class FreshIOCContainer : IFreshIOC
    {
        readonly object _gate = new object();
        // An instance registration holds the object itself; a type registration holds a Lazy that
        // builds one instance on first use and hands it out after (a singleton).
        readonly Dictionary<(Type, string), Func<object>> _registrations = new Dictionary<(Type, string), Func<object>>();

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
            => Register(instance, string.Empty);

        public void Register<RegisterType>(RegisterType instance, string name) where RegisterType : class
        {
            lock (_gate)
                _registrations[(typeof(RegisterType), name ?? string.Empty)] = () => instance;
        }

        public void Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            var single = new Lazy<object>(() => Build(typeof(RegisterImplementation)));
            lock (_gate)
                _registrations[(typeof(RegisterType), string.Empty)] = () => single.Value;
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
            => (ResolveType)Resolve(typeof(ResolveType));

        public ResolveType Resolve<ResolveType>(string name) where ResolveType : class
        {
            var found = Find(typeof(ResolveType), name ?? string.Empty);
            // Every failure in this container throws InvalidOperationException, including those at
            // Resolve(Type) and Build; TinyIoC, which the real FreshIOC wraps, throws
            // TinyIoCResolutionException instead.
            if (found == null)
                throw new InvalidOperationException($"Nothing is registered as {typeof(ResolveType).FullName} under the name '{name}'.");
            return (ResolveType)found();
        }

        public void Unregister<RegisterType>(string name)
        {
            lock (_gate)
                _registrations.Remove((typeof(RegisterType), name ?? string.Empty));
        }

        internal object Resolve(Type type)
        {
            var found = Find(type, string.Empty);
            if (found != null)
                return found();
            if (!IsBuildable(type))
                throw new InvalidOperationException($"Nothing is registered as {type.FullName} and it cannot be built.");
            return Build(type);
        }

        Func<object> Find(Type type, string name)
        {
            lock (_gate)
                return _registrations.TryGetValue((type, name), out var f) ? f : null;
        }

        static bool IsBuildable(Type type)
            => type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray
               && type.GetConstructors().Length > 0;

        bool CanResolve(Type type, HashSet<Type> seen)
        {
            if (Find(type, string.Empty) != null)
                return true;
            if (!IsBuildable(type) || !seen.Add(type))
                return false;
            var ok = type.GetConstructors().Any(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, seen)));
            seen.Remove(type);
            return ok;
        }

        // The greediest public constructor whose parameters can all be supplied is used.
        object Build(Type type)
        {
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var resolvable = parameters.Select(p => CanResolve(p.ParameterType, new HashSet<Type> { type })).ToArray();
                if (parameters.Where((p, i) => !resolvable[i] && !p.HasDefaultValue).Any())
                    continue;
                var args = parameters.Select((p, i) => resolvable[i] ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
                try
                {
                    return ctor.Invoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    // The constructor's own exception is rethrown here with its stack trace kept,
                    // unlike TinyIoC, which wraps it inside a TinyIoCResolutionException.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            throw new InvalidOperationException($"No constructor of {type.FullName} can be supplied from the container.");
        }
    }
}
