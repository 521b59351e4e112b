// Stand-in for the TinyIoC container (TinyIoC package): registrations, lifetimes, constructor injection and Func<> factories.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
    }

    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception innerException = null)
            : base("Unable to resolve type: " + type.FullName, innerException)
        {
        }
    }

    /// <summary>
    /// Not IDisposable here, unlike TinyIoC's container, which disposes the singletons it made when
    /// it is disposed.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        private readonly Dictionary<(Type, string), RegisterOptions> registrations = new Dictionary<(Type, string), RegisterOptions>();

        public sealed class RegisterOptions
        {
            private readonly object gate = new object();
            internal Func<TinyIoCContainer, NamedParameterOverloads, object> Create;
            internal Type Implementation;
            internal bool Singleton;
            internal bool HasInstance;
            internal object Instance;

            public RegisterOptions AsSingleton()
            {
                Singleton = true;
                return this;
            }

            internal RegisterOptions WithLifetime(bool singleton)
            {
                Singleton = singleton;
                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                Singleton = false;
                return this;
            }

            internal object Get(TinyIoCContainer container, NamedParameterOverloads parameters)
            {
                if (HasInstance)
                {
                    return Instance;
                }

                if (!Singleton)
                {
                    return Create(container, parameters);
                }

                lock (gate)
                {
                    if (!HasInstance)
                    {
                        Instance = Create(container, parameters);
                        HasInstance = true;
                    }

                    return Instance;
                }
            }
        }

        public sealed class MultiRegisterOptions
        {
            private readonly IEnumerable<RegisterOptions> options;

            internal MultiRegisterOptions(IEnumerable<RegisterOptions> options)
            {
                this.options = options;
            }

            public MultiRegisterOptions AsSingleton()
            {
                foreach (var option in options)
                {
                    option.AsSingleton();
                }

                return this;
            }
        }

        // An open generic (IFoo<>, Foo<>) gives each closed type its own registration, with the open one's lifetime.
        public RegisterOptions Register(Type registerType, Type registerImplementation) => Add(registerType, null, registerImplementation);

        public RegisterOptions Register<TImplementation>() where TImplementation : class
            => Add(typeof(TImplementation), null, typeof(TImplementation));

        public RegisterOptions Register<TType, TImplementation>() where TType : class where TImplementation : class, TType
            => Add(typeof(TType), null, typeof(TImplementation));

        public RegisterOptions Register<TType, TImplementation>(string name) where TType : class where TImplementation : class, TType
            => Add(typeof(TType), name, typeof(TImplementation));

        public RegisterOptions Register<TType>(TType instance) where TType : class
        {
            var options = Add(typeof(TType), null, null);
            options.Instance = instance;
            options.HasInstance = true;
            return options;
        }

        public RegisterOptions Register<TType>(Func<TinyIoCContainer, NamedParameterOverloads, TType> factory) where TType : class
            => Register(factory, null);

        public RegisterOptions Register<TType>(Func<TinyIoCContainer, NamedParameterOverloads, TType> factory, string name) where TType : class
        {
            var options = Add(typeof(TType), name, null);
            options.Create = (c, p) => factory(c, p);
            // AsSingleton can still be called on this factory registration and then caches the
            // first result, whereas TinyIoC throws a registration exception for a delegate
            // factory.
            options.Singleton = false;
            return options;
        }

        public MultiRegisterOptions RegisterMultiple<TType>(IEnumerable<Type> implementationTypes)
            => new MultiRegisterOptions(implementationTypes.Select(t => Add(typeof(TType), t.FullName, t)).ToList());

        public TType Resolve<TType>() where TType : class => (TType)Resolve(typeof(TType), null);

        public object Resolve(Type resolveType) => Resolve(resolveType, null);

        public object Resolve(Type resolveType, NamedParameterOverloads parameters) => Resolve(resolveType, null, parameters);

        // A name that is not registered falls back to the unnamed registration, then to building the type itself.
        private object Resolve(Type resolveType, string name, NamedParameterOverloads parameters)
        {
            parameters = parameters ?? new NamedParameterOverloads();
            var options = (name == null ? null : Find(resolveType, name)) ?? Find(resolveType, null) ?? Closed(resolveType);
            try
            {
                if (options != null)
                {
                    return options.Get(this, parameters);
                }

                var factory = Factory(resolveType);
                if (factory != null)
                {
                    return factory;
                }

                if (resolveType.IsGenericType && resolveType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    var itemType = resolveType.GetGenericArguments()[0];
                    // Unnamed registrations are included too, while TinyIoC's IEnumerable
                    // resolution returns only the named ones.
                    var items = Registered(itemType).Select(o => o.Get(this, new NamedParameterOverloads())).ToList();
                    var array = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }

                    return array;
                }

                if (resolveType.IsInterface || resolveType.IsAbstract)
                {
                    throw new TinyIoCResolutionException(resolveType);
                }

                return Construct(resolveType, parameters);
            }
            catch (TinyIoCResolutionException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TinyIoCResolutionException(resolveType, e);
            }
        }

        // Func<T>, Func<string, T> and Func<string, IDictionary<string, object>, T> are made on demand: they resolve T (by name, with parameters).
        private Delegate Factory(Type type)
        {
            if (!type.IsGenericType)
            {
                return null;
            }

            var definition = type.GetGenericTypeDefinition();
            var arguments = type.GetGenericArguments();
            var build = definition == typeof(Func<>) ? nameof(Factory0)
                : definition == typeof(Func<,>) && arguments[0] == typeof(string) ? nameof(Factory1)
                : definition == typeof(Func<,,>) && arguments[0] == typeof(string) && arguments[1] == typeof(IDictionary<string, object>) ? nameof(Factory2)
                : null;
            return build == null ? null : (Delegate)typeof(TinyIoCContainer).GetMethod(build, BindingFlags.NonPublic | BindingFlags.Instance)
                .MakeGenericMethod(arguments.Last()).Invoke(this, null);
        }

        private Func<T> Factory0<T>() => () => (T)Resolve(typeof(T), null, null);

        private Func<string, T> Factory1<T>() => name => (T)Resolve(typeof(T), name, null);

        private Func<string, IDictionary<string, object>, T> Factory2<T>() => (name, values) =>
        {
            var parameters = new NamedParameterOverloads();
            foreach (var value in values ?? new Dictionary<string, object>())
            {
                parameters[value.Key] = value.Value;
            }

            return (T)Resolve(typeof(T), name, parameters);
        };

        private RegisterOptions Add(Type registerType, string name, Type implementationType)
        {
            var options = new RegisterOptions
            {
                // An interface or abstract type is shared by default; a concrete type gets a new object on each resolve.
                Singleton = registerType.IsInterface || registerType.IsAbstract,
                Create = implementationType == null ? null : (c, p) => c.Construct(implementationType, p),
                Implementation = implementationType,
            };
            lock (registrations)
            {
                registrations[(registerType, name)] = options;
            }

            return options;
        }

        private RegisterOptions Find(Type type, string name)
        {
            lock (registrations)
            {
                registrations.TryGetValue((type, name), out var options);
                return options;
            }
        }

        private RegisterOptions Closed(Type type)
        {
            var open = type.IsGenericType ? Find(type.GetGenericTypeDefinition(), null) : null;
            if (open?.Implementation == null || !open.Implementation.IsGenericTypeDefinition)
            {
                return null;
            }

            lock (registrations)
            {
                return Find(type, null) ?? Add(type, null, open.Implementation.MakeGenericType(type.GetGenericArguments())).WithLifetime(open.Singleton);
            }
        }

        private List<RegisterOptions> Registered(Type type)
        {
            lock (registrations)
            {
                return registrations.Where(r => r.Key.Item1 == type).Select(r => r.Value).ToList();
            }
        }

        private bool CanResolve(Type type)
        {
            if (Find(type, null) != null || (type.IsGenericType && Find(type.GetGenericTypeDefinition(), null)?.Implementation != null))
            {
                return true;
            }

            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IEnumerable<>) || Factory(type) != null))
            {
                return true;
            }

            return type.IsClass && !type.IsAbstract && type != typeof(string)
                && type.GetConstructors().Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
        }

        private object Construct(Type type, NamedParameterOverloads parameters)
        {
            // The constructor with the most parameters that can all be supplied is taken.
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p =>
                    (parameters.TryGetValue(p.Name, out var value) && (value == null || p.ParameterType.IsInstanceOfType(value)))
                    || CanResolve(p.ParameterType)));
            if (constructor == null)
            {
                // The first parameter of the widest constructor that can't be supplied says why.
                var missing = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()?
                    .GetParameters().FirstOrDefault(p => !parameters.ContainsKey(p.Name) && !CanResolve(p.ParameterType));
                Exception inner = null;
                try { if (missing != null) Resolve(missing.ParameterType, null, null); } catch (Exception e) { inner = e; }
                throw new TinyIoCResolutionException(type, inner);
            }

            var args = constructor.GetParameters()
                .Select(p => parameters.TryGetValue(p.Name, out var value) ? value : Resolve(p.ParameterType, null, null))
                .ToArray();
            return constructor.Invoke(args);
        }
    }
}
