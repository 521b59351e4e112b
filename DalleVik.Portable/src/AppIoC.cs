using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using TinyIoC;

namespace DalleVik.Portable
{
    /// <summary>
    /// Static wrappers over App.IoCContainer that also record each registration or resolution with
    /// IoCUsageLogger. Calls made straight on the container leave no such record.
    /// </summary>
    public static class AppIoC
    {
        /// <summary>
        /// Registers the specified type.
        /// </summary>
        /// <typeparam name="TImplementation">Type to register.</typeparam>
        public static void Register<TImplementation>() where TImplementation : class
        {
            App.IoCContainer.Register<TImplementation>();
            // Logged only after the container call returns, so a registration that throws leaves
            // no record.
            IoCUsageLogger.Instance.LogRegistration(typeof(TImplementation));
        }

        /// <summary>
        /// Registers the specified implementation for the specified type.
        /// </summary>
        /// <typeparam name="TImplementation">Implementation type to register.</typeparam>
        public static void Register<TType, TImplementation>()
            where TType : class
            where TImplementation : class, TType
        {
            // The implementation type is logged, not the requested TType.
            App.IoCContainer.Register<TType, TImplementation>();
            IoCUsageLogger.Instance.LogRegistration(typeof(TImplementation));
        }

        public static void Register<TType, TImplementation>(string name)
            where TType : class
            where TImplementation : class, TType
        {
            // The name is not passed to the logger, so named and unnamed registrations of one type
            // log the same way.
            App.IoCContainer.Register<TType, TImplementation>(name);
            IoCUsageLogger.Instance.LogRegistration(typeof(TImplementation));
        }

        /// <summary>
        /// Registers the specified instance.
        /// </summary>
        /// <typeparam name="TType">Type to register the instance as.</typeparam>
        public static void Register<TType>(TType instance) where TType : class
        {
            App.IoCContainer.Register(instance);
            // Logs the runtime type of the instance, which may be a subtype of TType.
            IoCUsageLogger.Instance.LogRegistration(instance.GetType());
        }

        /// <summary>
        /// Registers a factory for the specified type.
        /// </summary>
        /// <typeparam name="TType">Type created by the factory.</typeparam>
        public static void Register<TType>(Func<TinyIoCContainer, NamedParameterOverloads, TType> factory) where TType : class
        {
            App.IoCContainer.Register(factory);
            // A factory is logged under TType, because the concrete type is only known once the
            // factory runs.
            IoCUsageLogger.Instance.LogRegistration(typeof(TType));
        }

        public static void Register<TType>(Func<TinyIoCContainer, NamedParameterOverloads, TType> factory, string name) where TType : class
        {
            App.IoCContainer.Register(factory, name);
            IoCUsageLogger.Instance.LogRegistration(typeof(TType));
        }

        /// <summary>
        /// Registers the specified type as a singleton.
        /// </summary>
        /// <typeparam name="TImplementation">Type to register.</typeparam>
        public static void RegisterSingleton<TImplementation>() where TImplementation : class
        {
            // Uses the singleton log call. The multi-instance and multiple-type registrations
            // below use the plain call.
            App.IoCContainer.Register<TImplementation>().AsSingleton();
            IoCUsageLogger.Instance.LogSingletonRegistration(typeof(TImplementation));
        }

        /// <summary>
        /// Registers the specified implementation for the specified type as a singleton.
        /// </summary>
        /// <typeparam name="TImplementation">Implementation type to register.</typeparam>
        public static void RegisterSingleton<TType, TImplementation>()
            where TType : class
            where TImplementation : class, TType
        {
            App.IoCContainer.Register<TType, TImplementation>().AsSingleton();
            IoCUsageLogger.Instance.LogSingletonRegistration(typeof(TImplementation));
        }

        /// <summary>
        /// AsMultiInstance makes every resolve build a new object. The log call does not record
        /// that lifetime.
        /// </summary>
        public static void RegisterMultiInstance<TType, TImplementation>()
            where TType : class
            where TImplementation : class, TType
        {
            App.IoCContainer.Register<TType, TImplementation>().AsMultiInstance();
            IoCUsageLogger.Instance.LogRegistration(typeof(TImplementation));
        }

        public static void RegisterMultiInstance<TType, TImplementation>(string name)
            where TType : class
            where TImplementation : class, TType
        {
            App.IoCContainer.Register<TType, TImplementation>(name).AsMultiInstance();
            IoCUsageLogger.Instance.LogRegistration(typeof(TImplementation));
        }

        public static void RegisterMultiple<TType>(params Type[] implementationTypes)
        {
            App.IoCContainer.RegisterMultiple<TType>(implementationTypes);
            // Logs the service type once, not each entry in implementationTypes.
            IoCUsageLogger.Instance.LogRegistration(typeof(TType));
        }

        public static void RegisterSingletonMultiple<TType>(params Type[] implementationTypes)
        {
            App.IoCContainer.RegisterMultiple<TType>(implementationTypes).AsSingleton();
            IoCUsageLogger.Instance.LogRegistration(typeof(TType));
        }

        /// <summary>
        /// Registers one implementation under two interfaces. Neither registration is logged.
        /// </summary>
        public static void RegisterSynchronizableRepository<TType, TImplementation>()
            where TType : ModelBase, ISynchronizable
            where TImplementation : class, IRepository<TType>, ISynchronizableSource<TType>
        {
            App.IoCContainer.Register<IRepository<TType>, TImplementation>();
            // The source is resolved through the IRepository<TType> registration. If that
            // registration is replaced, the source changes with it.
            App.IoCContainer.Register<ISynchronizableSource<TType>>((c, p)
                => c.Resolve<IRepository<TType>>() as ISynchronizableSource<TType>);
        }

        /// <summary>
        /// Resolves the specified typed object.
        /// </summary>
        /// <param name="type">Type of object to resolve.</param>
        public static object Resolve(Type type)
        {
            var returnValue = App.IoCContainer.Resolve(type);
            // Logged only after the resolve succeeds. A failed resolve throws before anything is
            // recorded.
            IoCUsageLogger.Instance.LogResolution(type);

            return returnValue;
        }

        /// <summary>
        /// Resolves the specified typed object.
        /// </summary>
        /// <param name="type">Type of object to resolve.</param>
        /// <param name="parameters">Any named parameter constructor overloads to pass to the IoC container when creating the specified type.</param>
        public static object Resolve(Type type, NamedParameterOverloads parameters)
        {
            var returnValue = App.IoCContainer.Resolve(type, parameters);
            IoCUsageLogger.Instance.LogResolution(type);

            return returnValue;
        }

        /// <summary>
        /// Resolves the specified typed object.
        /// </summary>
        /// <param name="type">Type of object to resolve.</param>
        /// <param name="parameters">Any named parameter constructor overloads to pass to the IoC container when creating the specified type.</param>
        /// <param name="iocContainer">Child container.</param>
        public static object Resolve(Type type, NamedParameterOverloads parameters, TinyIoCContainer iocContainer)
        {
            // Resolves from the given container instead of App.IoCContainer, but logs to the same
            // shared logger.
            var returnValue = iocContainer.Resolve(type, parameters);
            IoCUsageLogger.Instance.LogResolution(type);

            return returnValue;
        }

        /// <summary>
        /// Resolves the specified typed object.
        /// </summary>
        /// <typeparam name="TType">Type of object to be returned.</typeparam>
        public static TType Resolve<TType>() where TType : class
        {
            var returnValue = App.IoCContainer.Resolve<TType>();
            IoCUsageLogger.Instance.LogResolution(typeof(TType));

            return returnValue;
        }

        /// <summary>
        /// Resolves the specified typed object.
        /// </summary>
        /// <typeparam name="TType">Type of object to be returned.</typeparam>
        /// <param name="iocContainer">Child container.</param>
        public static TType Resolve<TType>(TinyIoCContainer iocContainer) where TType : class
        {
            var returnValue = iocContainer.Resolve<TType>();
            IoCUsageLogger.Instance.LogResolution(typeof(TType));

            return returnValue;
        }
    }
}
