// Stand-in for Autofac.Mvc5 (Autofac.Integration.Mvc, not served): MVC's dependency resolver over an
// Autofac container, resolving from one lifetime scope per web request, tagged
// MatchingScopeLifetimeTags.RequestLifetimeScopeTag so that InstancePerRequest registrations live in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Autofac.Core;
using Autofac.Core.Lifetime;

namespace Autofac.Integration.Mvc
{
    /// <summary>Hands out and ends the lifetime scope of the current request.</summary>
    public interface ILifetimeScopeProvider
    {
        ILifetimeScope ApplicationContainer { get; }
        ILifetimeScope GetLifetimeScope(Action<ContainerBuilder> configurationAction);
        void EndLifetimeScope();
    }

    /// <summary>
    /// Keeps the request scope in HttpContext.Items; where no HttpContext exists (a background thread, a test),
    /// one scope per thread stands for the request until EndLifetimeScope.
    /// </summary>
    public class RequestLifetimeScopeProvider : ILifetimeScopeProvider
    {
        private static readonly object ScopeKey = typeof(ILifetimeScope);
        [ThreadStatic] private static ILifetimeScope threadScope;

        public RequestLifetimeScopeProvider(ILifetimeScope container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            ApplicationContainer = container;
        }

        public ILifetimeScope ApplicationContainer { get; private set; }

        public ILifetimeScope GetLifetimeScope(Action<ContainerBuilder> configurationAction)
        {
            HttpContext context = HttpContext.Current;
            ILifetimeScope scope = context != null ? context.Items[ScopeKey] as ILifetimeScope : threadScope;
            if (scope == null)
            {
                scope = configurationAction == null
                    ? ApplicationContainer.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag)
                    : ApplicationContainer.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag, configurationAction);
                if (context != null) context.Items[ScopeKey] = scope; else threadScope = scope;
            }
            return scope;
        }

        public void EndLifetimeScope()
        {
            HttpContext context = HttpContext.Current;
            ILifetimeScope scope = context != null ? context.Items[ScopeKey] as ILifetimeScope : threadScope;
            if (scope == null) return;
            if (context != null) context.Items.Remove(ScopeKey); else threadScope = null;
            scope.Dispose();
        }
    }

    public class AutofacDependencyResolver : IDependencyResolver
    {
        private readonly ILifetimeScopeProvider lifetimeScopeProvider;
        private readonly Action<ContainerBuilder> configurationAction;

        public AutofacDependencyResolver(ILifetimeScope container)
            : this(container, new RequestLifetimeScopeProvider(container)) { }

        public AutofacDependencyResolver(ILifetimeScope container, ILifetimeScopeProvider lifetimeScopeProvider)
            : this(container, lifetimeScopeProvider, null) { }

        public AutofacDependencyResolver(ILifetimeScope container, ILifetimeScopeProvider lifetimeScopeProvider, Action<ContainerBuilder> configurationAction)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            if (lifetimeScopeProvider == null) throw new ArgumentNullException(nameof(lifetimeScopeProvider));
            ApplicationContainer = container;
            this.lifetimeScopeProvider = lifetimeScopeProvider;
            this.configurationAction = configurationAction;
        }

        /// <summary>The resolver MVC currently uses, when it is this one.</summary>
        public static AutofacDependencyResolver Current
        {
            get { return DependencyResolver.Current as AutofacDependencyResolver; }
        }

        public ILifetimeScope ApplicationContainer { get; private set; }

        public ILifetimeScope RequestLifetimeScope
        {
            get { return lifetimeScopeProvider.GetLifetimeScope(configurationAction); }
        }

        public object GetService(Type serviceType)
        {
            return RequestLifetimeScope.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            Type enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)RequestLifetimeScope.Resolve(enumerableType)).ToList();
        }

        /// <summary>Ends the current request's scope (disposing what it made).</summary>
        public void EndRequestLifetimeScope()
        {
            lifetimeScopeProvider.EndLifetimeScope();
        }
    }

    /// <summary>Ends the request's lifetime scope when the request ends (register it in web.config's modules).</summary>
    public class RequestLifetimeHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.EndRequest += (sender, e) =>
            {
                AutofacDependencyResolver resolver = AutofacDependencyResolver.Current;
                if (resolver != null) resolver.EndRequestLifetimeScope();
            };
        }

        public void Dispose() { }
    }
}
