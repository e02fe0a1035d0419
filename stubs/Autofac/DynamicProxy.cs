// Stand-in for Autofac.Extras.DynamicProxy (not served): EnableInterfaceInterceptors / InterceptedBy,
// which wrap each resolved component in a Castle.Core interface proxy (Castle.Core is served) that
// runs the interceptors the registration names.
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Builder;
using Autofac.Core;
using Castle.DynamicProxy;

namespace Autofac
{
    public static class InterceptionRegistrationExtensions
    {
        /// <summary>Metadata key under which a registration keeps the services of its interceptors.</summary>
        private const string InterceptorsPropertyName = "Autofac.Extras.DynamicProxy.RegistrationExtensions.InterceptorsPropertyName";

        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        /// <summary>Names interceptors (registered in the container under these types) for the registration.</summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InterceptedBy<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> builder, params Type[] interceptorServiceTypes)
        {
            object existing;
            var services = builder.RegistrationData.Metadata.TryGetValue(InterceptorsPropertyName, out existing)
                ? ((IEnumerable<Service>)existing).ToList() : new List<Service>();
            services.AddRange(interceptorServiceTypes.Select(t => (Service)new TypedService(t)));
            builder.RegistrationData.Metadata[InterceptorsPropertyName] = services;
            return builder;
        }

        /// <summary>
        /// On activation, replaces the component by a proxy implementing all the interfaces it is registered as,
        /// which passes every call through the interceptors named with InterceptedBy before reaching the component.
        /// </summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> EnableInterfaceInterceptors<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> builder)
        {
            builder.OnActivating(e =>
            {
                object value;
                if (!e.Component.Metadata.TryGetValue(InterceptorsPropertyName, out value))
                    return;
                IInterceptor[] interceptors = ((IEnumerable<Service>)value)
                    .Select(s => (IInterceptor)e.Context.ResolveService(s)).ToArray();
                Type[] interfaces = e.Component.Services.OfType<IServiceWithType>().Select(s => s.ServiceType)
                    .Where(t => t.IsInterface && t.IsInstanceOfType(e.Instance)).Distinct().ToArray();
                if (interfaces.Length == 0 || interceptors.Length == 0)
                    return;
                object proxy = ProxyGenerator.CreateInterfaceProxyWithTarget(interfaces[0], interfaces.Skip(1).ToArray(),
                    e.Instance, interceptors);
                e.ReplaceInstance(proxy);
            });
            return builder;
        }
    }
}
