using System;
using System.IO;
using System.Web.Mvc;
using WFM.CommonHelper.Interface;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>Name scopes, view paths and template contexts of an HtmlHelper.</summary>
    public static class HtmlHelperExtensions
    {
        /// <summary>A view data container over given view data (for helpers made on the fly).</summary>
        public class ViewDataContainer : IViewDataContainer
        {
            public ViewDataContainer(ViewDataDictionary viewData) { ViewData = viewData; }
            public ViewDataDictionary ViewData { get; set; }
        }

        /// <summary>A view context for a model property: its own view data, prefix and Ui helper.</summary>
        public class TemplateContext
        {
            internal TemplateContext(HtmlHelper html, UiHelper ui) { Html = html; Ui = ui; }
            public HtmlHelper Html { get; private set; }
            public UiHelper Ui { get; private set; }
        }

        /// <summary>
        /// Restores the prefix that was current when the scope opened. Nested scopes must be
        /// disposed in reverse order, or a stale prefix is put back.
        /// </summary>
        private sealed class Scope : IDisposable
        {
            private readonly TemplateInfo m_Info;
            private readonly string m_Previous;
            public Scope(TemplateInfo info, string prefix) { m_Info = info; m_Previous = info.HtmlFieldPrefix; info.HtmlFieldPrefix = prefix; }
            public void Dispose() { m_Info.HtmlFieldPrefix = m_Previous; }
        }

        /// <summary>Opens a name scope: field names and ids rendered inside are prefixed with the name.</summary>
        public static IDisposable BeginNameScope(this HtmlHelper html, string name)
        {
            // The scope is dotted under the current prefix, e.g. "Order" and "Lines" give
            // "Order.Lines".
            return html.BeginNameScope(name, true, false);
        }

        /// <summary>Opens a name scope, under the current one or alone, as "name" or as index "[name]".</summary>
        public static IDisposable BeginNameScope(this HtmlHelper html, string name, bool inheritParentScope, bool asIndex)
        {
            TemplateInfo info = html.ViewData.TemplateInfo;
            string parent = inheritParentScope ? info.HtmlFieldPrefix : string.Empty;
            // For example, parent "Order" with index "0" gives "Order[0]". An empty parent gives
            // just the name, and an empty name keeps the parent. An index with no parent gives
            // "[0]".
            string prefix = asIndex ? parent + "[" + name + "]" : (string.IsNullOrEmpty(parent) ? name : string.IsNullOrEmpty(name) ? parent : parent + "." + name);
            // The prefix is null only when both the parent and the name are missing. TemplateInfo
            // gets an empty string instead.
            return new Scope(info, prefix ?? string.Empty);
        }

        public static string GetNameFromScope(this HtmlHelper html, string name)
        {
            // For example, prefix "Order" with name "Id" gives "Order.Id". An empty prefix leaves
            // the name unchanged.
            return html.ViewData.TemplateInfo.GetFullHtmlFieldName(name);
        }

        public static string GetIdFromScope(this HtmlHelper html, string name)
        {
            // Invalid id characters become '_', so "Order.Lines[0]" gives "Order_Lines_0_".
            return html.MakeId(html.GetNameFromScope(name));
        }

        /// <summary>The field name without the current scope's prefix (when it already carries it).</summary>
        public static string GetNameSuffix(this HtmlHelper html, string fieldName)
        {
            string prefix = html.ViewData.TemplateInfo.HtmlFieldPrefix;
            if (string.IsNullOrEmpty(prefix) || fieldName == null) return fieldName;
            if (fieldName == prefix) return string.Empty;
            // The dot is required, so with prefix "Order", "Order.Id" gives "Id" but "OrderId" is
            // left unchanged.
            return fieldName.StartsWith(prefix + ".") ? fieldName.Substring(prefix.Length + 1) : fieldName;
        }

        public static string MakeId(this HtmlHelper html, string name)
        {
            // CreateSanitizedId returns null for an empty name. Callers get an empty string
            // instead.
            return TagBuilder.CreateSanitizedId(name) ?? string.Empty;
        }

        /// <summary>The action DevExpress callbacks are posted to: the current one.</summary>
        public static string GetCallbackAction(this HtmlHelper html)
        {
            return html.ViewContext.RouteData.GetActionName();
        }

        /// <summary>The current view's path without "~" and extension, e.g. "/Views/Issues/IssueEdit".</summary>
        public static string GetViewPath(this HtmlHelper html)
        {
            // A path recorded in the view data wins over the path of the compiled view.
            string path = html.ViewData.GetViewPath();
            if (path == null)
            {
                var view = html.ViewContext.View as BuildManagerCompiledView;
                if (view != null) path = ViewDataDictionaryExtensions.NormalizeViewPath(view.ViewPath);
            }
            return path ?? string.Empty;
        }

        public static TemplateContext CreateTemplateContext(this HtmlHelper html, ModelMetadata metadata, string htmlFieldName)
        {
            // The new dictionary copies the parent's entries, so values set inside the template do
            // not flow back. The prefix is the parent prefix combined with the field name.
            var viewData = new ViewDataDictionary(html.ViewDataContainer.ViewData)
            {
                Model = metadata.Model,
                ModelMetadata = metadata,
                TemplateInfo = new TemplateInfo { HtmlFieldPrefix = html.ViewData.TemplateInfo.GetFullHtmlFieldName(htmlFieldName) }
            };
            // The parent's writer is reused, so the template renders into the same response.
            var context = new ViewContext(html.ViewContext, html.ViewContext.View, viewData, html.ViewContext.TempData, html.ViewContext.Writer);
            var helper = new HtmlHelper(context, new ViewDataContainer(viewData));
            return new TemplateContext(helper, new UiHelper(helper, new UrlHelper(html.ViewContext.RequestContext)));
        }
    }
}
