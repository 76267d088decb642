// Stand-in for MvvmCross core: Mvx.IoCProvider (IoC container with constructor injection), CreatableTypes registration,
// exception helpers, logging (IMvxLog over Serilog's static logger), settings and the string-to-type parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>The container; the setup replaces it with a fresh one on every start.</summary>
        public static IMvxIoCProvider IoCProvider { get; set; } = new MvxIoCContainer();
    }
}

namespace MvvmCross.IoC
{
    /// <summary>
    /// The MvvmCross interface also offers members such as TryResolve, CanResolve&lt;T&gt; and
    /// RegisterType(Type, Type). This one declares only the members below, so calls to the others
    /// do not compile against the stub.
    /// </summary>
    public interface IMvxIoCProvider
    {
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterSingleton(Type type, Func<object> constructor);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool CanResolve(Type type);
        object IoCConstruct(Type type);
    }

    /// <summary>Type-keyed factories; singletons are built once, on first resolve, under a lock per registration.</summary>
    public class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        private void Set(Type type, Func<object> factory)
        {
            lock (_factories)
            {
                _factories[type] = factory;
            }
        }

        /// <summary>Builds on first call, once; a factory that throws is tried again on the next call.</summary>
        internal static Func<object> Once(Func<object> factory)
        {
            object value = null;
            var gate = new object();
            return () =>
            {
                lock (gate)
                {
                    return value ??= factory();
                }
            };
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class => Set(typeof(TInterface), () => instance);
        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class => Set(typeof(TInterface), Once(constructor));
        public void RegisterSingleton(Type type, Func<object> constructor) => Set(type, Once(constructor));
        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface => Set(typeof(TInterface), Once(() => IoCConstruct(typeof(TType))));
        public void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class => Set(typeof(TInterface), Once(constructor));
        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class => Set(typeof(TInterface), constructor);
        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => Set(typeof(TFrom), () => IoCConstruct(typeof(TTo)));

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_factories)
            {
                return _factories.ContainsKey(type);
            }
        }

        public object Resolve(Type type)
        {
            Func<object> factory;
            lock (_factories)
            {
                if (!_factories.TryGetValue(type, out factory))
                    throw new InvalidOperationException($"No registration for {type.FullName}");
            }
            return factory();
        }

        /// <summary>Uses the constructor with the most parameters that can all be resolved (parameterless as the last resort).</summary>
        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.HasDefaultValue));
            if (constructor == null)
                throw new InvalidOperationException($"No constructor of {type.FullName} can be satisfied from the container; unregistered: "
                    + string.Join(", ", type.GetConstructors().SelectMany(c => c.GetParameters()).Where(p => !CanResolve(p.ParameterType)).Select(p => p.ParameterType.Name).Distinct()));
            var arguments = constructor.GetParameters()
                .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string suffix) => types.Where(t => t.Name.EndsWith(suffix, StringComparison.Ordinal));

        /// <summary>Pairs each class with every interface it implements.</summary>
        public static IEnumerable<KeyValuePair<Type, Type[]>> AsInterfaces(this IEnumerable<Type> types) => types.Select(t => new KeyValuePair<Type, Type[]>(t, t.GetInterfaces()));

        /// <summary>One shared instance per class, built on first resolve, under each of its interfaces.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<KeyValuePair<Type, Type[]>> pairs)
        {
            foreach (var pair in pairs.ToList())
            {
                var implementation = pair.Key;
                var instance = MvxIoCContainer.Once(() => Mvx.IoCProvider.IoCConstruct(implementation));
                foreach (var service in pair.Value)
                    Mvx.IoCProvider.RegisterSingleton(service, instance);
            }
        }

        internal static IEnumerable<Type> Creatable(this Assembly assembly) => assembly.GetExportedTypes()
            .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructors().Length > 0);
    }
}

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class MvxExceptionExtensions
    {
        public static Exception MvxWrap(this Exception exception, string message) => new MvxException(message, exception);

        public static string ToLongString(this Exception exception)
        {
            var text = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e != exception)
                    text.AppendLine("--- inner exception ---");
                text.AppendLine($"{e.GetType().FullName}: {e.Message}");
                if (e.StackTrace != null)
                    text.AppendLine(e.StackTrace);
            }
            return text.ToString();
        }
    }
}

namespace MvvmCross.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public enum MvxLogProviderType
    {
        None,
        Console,
        Serilog
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(string name);
    }

    public static class MvxLogExtensions
    {
        public static void Trace(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Trace, () => message, null, args);
        public static void Debug(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Debug, () => message, null, args);
        public static void Info(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Info, () => message, null, args);
        public static void Warn(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Warn, () => message, null, args);
        public static void Error(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Error, () => message, null, args);
        public static void Fatal(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Fatal, () => message, null, args);
        public static void WarnException(this IMvxLog log, string message, Exception exception, params object[] args) => log.Log(MvxLogLevel.Warn, () => message, exception, args);
        public static void ErrorException(this IMvxLog log, string message, Exception exception, params object[] args) => log.Log(MvxLogLevel.Error, () => message, exception, args);
        public static void FatalException(this IMvxLog log, string message, Exception exception, params object[] args) => log.Log(MvxLogLevel.Fatal, () => message, exception, args);

        /// <summary>Formats "{0}"-style placeholders; a message without placeholders is kept as it is.</summary>
        internal static string Format(Func<string> messageFunc, object[] args)
        {
            var message = messageFunc?.Invoke() ?? string.Empty;
            if (args == null || args.Length == 0)
                return message;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, message, args);
            }
            catch (FormatException)
            {
                return message;
            }
        }
    }

    /// <summary>Writes through Serilog's static Log.Logger as it is at the time of each call.</summary>
    public class MvxSerilogLogProvider : IMvxLogProvider
    {
        public IMvxLog GetLogFor(string name) => new SerilogLog(name);

        private class SerilogLog : IMvxLog
        {
            private readonly string _name;

            public SerilogLog(string name)
            {
                _name = name;
            }

            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                var level = (Serilog.Events.LogEventLevel)(int)logLevel;
                var logger = Serilog.Log.Logger.ForContext("SourceContext", _name);
                if (messageFunc == null)
                    return logger.IsEnabled(level);
                logger.Write(level, exception, "{Message:l}", MvxLogExtensions.Format(messageFunc, formatParameters));
                return true;
            }
        }
    }

    /// <summary>Writes to standard error; used when no Serilog provider is asked for.</summary>
    public class MvxConsoleLogProvider : IMvxLogProvider
    {
        public IMvxLog GetLogFor(string name) => new ConsoleLog(name);

        private class ConsoleLog : IMvxLog
        {
            private readonly string _name;

            public ConsoleLog(string name)
            {
                _name = name;
            }

            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                if (messageFunc != null)
                    Console.Error.WriteLine($"[{logLevel}] {_name}: {MvxLogExtensions.Format(messageFunc, formatParameters)}{(exception == null ? "" : " " + exception)}");
                return true;
            }
        }
    }
}

namespace MvvmCross.Core
{
    public interface IMvxSettings
    {
        bool AlwaysRaiseInpcOnUserInterfaceThread { get; set; }
    }

    public class MvxSettings : IMvxSettings
    {
        public bool AlwaysRaiseInpcOnUserInterfaceThread { get; set; }
    }

    public interface IMvxStringToTypeParser
    {
        bool TypeSupported(Type targetType);
        object ReadValue(string rawValue, Type targetType, string fieldOrParameterName);
    }

    /// <summary>Converts URL/bundle strings to parameter types (invariant culture); empty or unreadable gives the type's default.</summary>
    public class MvxStringToTypeParser : IMvxStringToTypeParser
    {
        public bool TypeSupported(Type targetType)
        {
            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime);
        }

        public object ReadValue(string rawValue, Type targetType, string fieldOrParameterName)
        {
            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            var fallback = targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null ? Activator.CreateInstance(targetType) : null;
            if (type == typeof(string))
                return rawValue;
            if (string.IsNullOrWhiteSpace(rawValue))
                return fallback;
            try
            {
                if (type.IsEnum)
                    return Enum.Parse(type, rawValue, true);
                if (type == typeof(Guid))
                    return Guid.Parse(rawValue);
                return Convert.ChangeType(rawValue, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                return fallback;
            }
        }
    }
}
