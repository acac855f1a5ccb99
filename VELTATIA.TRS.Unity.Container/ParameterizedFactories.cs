/*
 * Lets Unity resolve Func delegates with one to eight parameters by registering a factory for each
 * open Func shape. The first request for a closed Func type compiles an expression that packs the
 * call's arguments into an object array for a Builder. That compiled maker is cached per Func type
 * and shared by all containers. A new Builder, tied to the resolving container and to the Func's
 * last generic argument, is made on every resolution.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using Unity;

namespace VELTATIA.TRS.Unity.Container
{
    /// <summary>
    /// The factories with arguments (Func&lt;T1, ..., TResult&gt;) that the classes take as
    /// dependencies and that no package registers by name: the delegate builds the type registered
    /// for TResult (else TResult itself) through its constructor that takes the arguments, then
    /// injects its dependencies from the container that resolved the factory.
    /// </summary>
    public static class ParameterizedFactories
    {
        /// <summary>
        /// Open Func shapes with one to eight parameters. Func with no parameters is not in the
        /// list, so it is never registered here.
        /// </summary>
        private static readonly Type[] FuncTypes =
        {
            typeof(Func<,>), typeof(Func<,,>), typeof(Func<,,,>), typeof(Func<,,,,>),
            typeof(Func<,,,,,>), typeof(Func<,,,,,,>), typeof(Func<,,,,,,,>), typeof(Func<,,,,,,,,>)
        };

        /// <summary>
        /// Keyed by the closed Func type, so each shape's expression is compiled once per process,
        /// not once per resolve.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Func<Builder, Delegate>> Factories = new ConcurrentDictionary<Type, Func<Builder, Delegate>>();

        public static IUnityContainer RegisterParameterizedFactories(this IUnityContainer container)
        {
            foreach (var funcType in FuncTypes)
            {
                // resolving is the container doing the resolve, so a child container's
                // registrations and BuildUp are used. The last generic argument of the Func is its
                // result type.
                container.RegisterFactory(funcType, (resolving, type, name) => Factories.GetOrAdd(type, Compile)(new Builder(resolving, type.GetGenericArguments().Last())));
            }
            return container;
        }

        private static Func<Builder, Delegate> Compile(Type funcType)
        {
            var types = funcType.GetGenericArguments();
            // Every generic argument except the last becomes a lambda parameter. For example,
            // Func<string, int, IFoo> gives a0 of type string and a1 of type int.
            var arguments = types.Take(types.Length - 1).Select((t, i) => Expression.Parameter(t, "a" + i)).ToArray();
            var builder = Expression.Parameter(typeof(Builder), "builder");
            var build = Expression.Call(builder, typeof(Builder).GetMethod(nameof(Builder.Build)),
                Expression.NewArrayInit(typeof(object), arguments.Select(a => Expression.Convert(a, typeof(object)))));
            // Build's object result is cast to the Func's result type, so a built object that does
            // not fit that type fails with InvalidCastException when the delegate is called.
            var factory = Expression.Lambda(funcType, Expression.Convert(build, types.Last()), arguments);
            // The outer lambda takes a Builder and returns the inner Func, which closes over that
            // Builder, so each resolved delegate keeps its own container and cache.
            return Expression.Lambda<Func<Builder, Delegate>>(factory, builder).Compile();
        }

        private class Builder
        {
            private readonly IUnityContainer _container;
            private readonly Type _resultType;
            /// <summary>
            /// The mapped type, set on the first Build and then reused for as long as this
            /// Builder's delegate lives.
            /// </summary>
            private Type _type;

            public Builder(IUnityContainer container, Type resultType)
            {
                _container = container;
                _resultType = resultType;
            }

            public object Build(object[] arguments)
            {
                // The registered type is looked up once a factory, not at every call.
                var type = _type ?? (_type = _container.Registrations.LastOrDefault(r => r.RegisteredType == _resultType && r.Name == null)?.MappedToType ?? _resultType);
                // Uses the first public constructor whose parameter count matches and whose every
                // parameter accepts its argument. A null fits only reference-type parameters, not
                // value types or Nullable. For example, ("x", null) matches (string, IFoo) but not
                // (string, int?).
                var constructor = type.GetConstructors().FirstOrDefault(c =>
                {
                    var parameters = c.GetParameters();
                    return parameters.Length == arguments.Length && parameters.Select((p, i) =>
                        arguments[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(arguments[i])).All(fits => fits);
                });
                if (constructor == null)
                {
                    throw new InvalidOperationException($"{type} has no constructor taking {arguments.Length} argument(s) of the types given.");
                }
                // Constructor parameters come only from the call's arguments. BuildUp then injects
                // the new instance's other dependencies from the container.
                return _container.BuildUp(type, constructor.Invoke(arguments));
            }
        }
    }
}
