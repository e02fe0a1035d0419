using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WFM.Data;
using WFM.Data.ViewModels;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>Answers whether the logged-in user may do something.</summary>
    public static class AccessRightHelper
    {
        /// <summary>The logged-in user, kept in the session under "User".</summary>
        public static WFMUser CurrentUser
        {
            get
            {
                HttpContext context = HttpContext.Current;
                // Null outside a request, without a session, or when the session holds no WFMUser
                // under "User".
                return context != null && context.Session != null ? context.Session["User"] as WFMUser : null;
            }
        }

        /// <summary>
        /// Evaluates a permission expression against the user's permissions (the logged-in user's when none is given).
        /// The expression is made of permission codes (numbers or names of WFMEnums.WFM_UI_Permission) and the
        /// operators &amp; (and), | (or), ! (not) with parentheses, e.g. "(101 | 102) &amp; !103".
        /// An empty expression restricts nothing.
        /// </summary>
        public static bool EvaluatePermission(string expression, WFMUser user)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return true;
            user = user ?? CurrentUser;
            // With no user or no permissions the set is empty, so every plain code is false and
            // every negated code is true.
            var granted = new HashSet<int>(user != null && user.UserPermissions != null
                ? user.UserPermissions.Select(p => p.Key) : Enumerable.Empty<int>());
            int pos = 0;
            // | binds loosest, then &, then !, with parentheses innermost. "101 | 102 & !103"
            // reads as 101 | (102 & !103).
            bool result = ParseOr(expression, ref pos, granted);
            // Peek skips trailing spaces. Anything else left over, such as a stray ')', throws.
            if (Peek(expression, ref pos) != '\0')
                throw new FormatException("Unexpected '" + expression[pos] + "' in permission expression: " + expression);
            return result;
        }

        private static bool ParseOr(string s, ref int pos, HashSet<int> granted)
        {
            bool value = ParseAnd(s, ref pos, granted);
            while (Peek(s, ref pos) == '|')
            {
                Skip(s, ref pos, '|');
                // The right side is always parsed, so an unknown code there throws even when the
                // left side already decides the result.
                bool right = ParseAnd(s, ref pos, granted);
                value = value || right;
            }
            return value;
        }

        private static bool ParseAnd(string s, ref int pos, HashSet<int> granted)
        {
            bool value = ParseUnary(s, ref pos, granted);
            while (Peek(s, ref pos) == '&')
            {
                Skip(s, ref pos, '&');
                bool right = ParseUnary(s, ref pos, granted);
                value = value && right;
            }
            return value;
        }

        private static bool ParseUnary(string s, ref int pos, HashSet<int> granted)
        {
            char c = Peek(s, ref pos);
            if (c == '!')
            {
                // ! applies only to the next operand, so "!101 & 102" is (!101) & 102. "!!101" is
                // allowed.
                pos++;
                return !ParseUnary(s, ref pos, granted);
            }
            if (c == '(')
            {
                pos++;
                bool value = ParseOr(s, ref pos, granted);
                if (Peek(s, ref pos) != ')')
                    throw new FormatException("Missing ')' in permission expression: " + s);
                pos++;
                return value;
            }
            int start = pos;
            // A code runs over letters, digits and underscores. An operator where a code belongs
            // leaves it empty, and that reaches the throw below.
            while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_'))
                pos++;
            string code = s.Substring(start, pos - start);
            int id;
            WFMEnums.WFM_UI_Permission named;
            if (int.TryParse(code, out id))
                return granted.Contains(id);
            // Names match ignoring case and must be WFM_UI_Permission names.
            if (code.Length > 0 && Enum.TryParse(code, true, out named))
                return granted.Contains((int)named);
            throw new FormatException("Unknown permission '" + code + "' in permission expression: " + s);
        }

        private static char Peek(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
            return pos < s.Length ? s[pos] : '\0';
        }

        // Accepts the operator written once or doubled ("&" or "&&").
        private static void Skip(string s, ref int pos, char op)
        {
            pos++;
            if (pos < s.Length && s[pos] == op)
                pos++;
        }

        /// <summary>
        /// Whether the logged-in user may call a controller action (the current controller when none is given):
        /// the [Authorize] attributes of the controller and the action must let the user in (roles by WFMUser.UserRoles).
        /// An action that can't be found gives <paramref name="allowIfNotFound"/>.
        /// </summary>
        public static bool HasAccessToAction(string action, string controller, bool allowIfNotFound = false)
        {
            System.Reflection.MethodInfo method = FindAction(action, controller);
            if (method == null)
                return allowIfNotFound;
            if (method.IsDefined(typeof(System.Web.Mvc.AllowAnonymousAttribute), true))
                return true;
            // Controller rules and action rules, inherited ones included, must all pass.
            var rules = method.ReflectedType.GetCustomAttributes(typeof(System.Web.Mvc.AuthorizeAttribute), true)
                .Concat(method.GetCustomAttributes(typeof(System.Web.Mvc.AuthorizeAttribute), true))
                .Cast<System.Web.Mvc.AuthorizeAttribute>().ToList();
            // With no [Authorize] on either, access is open even with no logged-in user.
            if (rules.Count == 0)
                return true;
            WFMUser user = CurrentUser;
            if (user == null)
                return false;
            // Splits "a, b,,c" into a, b, c. An empty or null list sets no limit on that side of
            // the rule.
            Func<string, string[]> split = v => (v ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
            // Within each rule, users and roles must both match where listed. Names are compared
            // ignoring case.
            return rules.All(r =>
                (split(r.Users).Length == 0 || split(r.Users).Contains(user.UserName, StringComparer.OrdinalIgnoreCase)) &&
                (split(r.Roles).Length == 0 || split(r.Roles).Intersect(user.UserRoles ?? new string[0], StringComparer.OrdinalIgnoreCase).Any()));
        }

        /// <summary>Whether the user may call the current action and, for a <see cref="BaseViewModel"/>, edit the model.</summary>
        public static bool HasAccessToCurrentRequest(object model)
        {
            System.Web.Routing.RouteData route = CurrentRoute;
            // Without a route the action check is skipped. An action that can't be found passes
            // here.
            if (route != null && !HasAccessToAction(route.Values["action"] as string, route.Values["controller"] as string, true))
                return false;
            var viewModel = model as BaseViewModel;
            // Any model that is not a BaseViewModel, null included, passes on the action check
            // alone.
            return viewModel == null || viewModel.CanEdit;
        }

        /// <summary>Whether the current controller has the named action.</summary>
        public static bool DoesActionExist(string actionName)
        {
            return FindAction(actionName, null) != null;
        }

        private static System.Web.Routing.RouteData CurrentRoute
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context != null && context.Request.RequestContext != null ? context.Request.RequestContext.RouteData : null;
            }
        }

        /// <summary>
        /// Controller types by name, ignoring case, kept for the AppDomain's lifetime. A name that
        /// matched nothing is cached as null and never searched again.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Type> s_Controllers =
            new System.Collections.Concurrent.ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The public action method of a controller (found by class name "{controller}Controller" or [ActionName]).</summary>
        private static System.Reflection.MethodInfo FindAction(string action, string controller)
        {
            // With no controller given, the current route's controller is used. Outside a request
            // the lookup gives null.
            if (string.IsNullOrEmpty(controller) && CurrentRoute != null)
                controller = CurrentRoute.Values["controller"] as string;
            if (string.IsNullOrEmpty(action) || string.IsNullOrEmpty(controller))
                return null;
            Type type = s_Controllers.GetOrAdd(controller, name => AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a =>
                {
                    // An assembly whose types can't be read (under Mono a plain TypeLoadException, e.g. System.Web.Helpers without System.Web.DataVisualization) is skipped.
                    try { return a.GetTypes().Where(t => typeof(System.Web.Mvc.Controller).IsAssignableFrom(t)).ToArray(); }
                    catch (Exception e) when (e is System.Reflection.ReflectionTypeLoadException || e is TypeLoadException) { return new Type[0]; }
                })
                .FirstOrDefault(t => !t.IsAbstract && string.Equals(t.Name, name + "Controller", StringComparison.OrdinalIgnoreCase)));
            if (type == null)
                return null;
            // Only public instance methods declared below Controller count, so Controller's own
            // public methods are never taken as actions.
            return type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(m => typeof(System.Web.Mvc.Controller).IsAssignableFrom(m.DeclaringType) && m.DeclaringType != typeof(System.Web.Mvc.Controller))
                .FirstOrDefault(m =>
                {
                    var named = (System.Web.Mvc.ActionNameAttribute)m.GetCustomAttributes(typeof(System.Web.Mvc.ActionNameAttribute), true).FirstOrDefault();
                    // [ActionName] replaces the method name and [NonAction] methods are skipped.
                    // The first match wins, so overloads such as GET and POST share one result.
                    return string.Equals(named != null ? named.Name : m.Name, action, StringComparison.OrdinalIgnoreCase)
                        && !m.IsDefined(typeof(System.Web.Mvc.NonActionAttribute), true);
                });
        }
    }
}
