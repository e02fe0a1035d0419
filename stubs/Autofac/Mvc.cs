// Stand-in for Autofac.Mvc5 (Autofac.Integration.Mvc, not served): MVC's dependency resolver over an
// Autofac container, resolving from one lifetime scope per web request, tagged
// MatchingScopeLifetimeTags.RequestLifetimeScopeTag so that InstancePerRequest registrations live in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Autofac.Core.Lifetime;

namespace Autofac.Integration.Mvc
{
    public class AutofacDependencyResolver : IDependencyResolver
    {
        private static readonly object ScopeKey = typeof(ILifetimeScope);
        [ThreadStatic] private static ILifetimeScope threadScope;
        private readonly ILifetimeScope container;

        public AutofacDependencyResolver(ILifetimeScope container)
        {
            this.container = container;
        }

        /// <summary>The resolver MVC currently uses, when it is this one.</summary>
        public static AutofacDependencyResolver Current
        {
            get { return DependencyResolver.Current as AutofacDependencyResolver; }
        }

        /// <summary>
        /// The request's scope, kept in HttpContext.Items; where no HttpContext exists (a background thread, a test),
        /// one scope per thread stands for the request until EndRequestLifetimeScope.
        /// </summary>
        private ILifetimeScope RequestLifetimeScope
        {
            get
            {
                HttpContext context = HttpContext.Current;
                ILifetimeScope scope = context != null ? context.Items[ScopeKey] as ILifetimeScope : threadScope;
                if (scope == null)
                {
                    scope = container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
                    if (context != null) context.Items[ScopeKey] = scope; else threadScope = scope;
                }
                return scope;
            }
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
            HttpContext context = HttpContext.Current;
            ILifetimeScope scope = context != null ? context.Items[ScopeKey] as ILifetimeScope : threadScope;
            if (scope == null) return;
            if (context != null) context.Items.Remove(ScopeKey); else threadScope = null;
            scope.Dispose();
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
