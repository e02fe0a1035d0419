  /*
   * Renders anchor tags that open web help in the window named WWHFrame. Every public overload
   * turns a help topic ID into a URL under the help base path and passes it, with a name, text and
   * window target, to the private overload, which builds the anchor and sets its onclick script.
   * The topic ID comes either from the caller or from the ViewBag's HelpTopic, and it is resolved
   * to a page fragment by reading a static field of WebHelpTopics through reflection.
   */
  using System;
  using System.Reflection;
  using System.Web;
  using System.Web.Mvc;
  using WFM.CommonHelper.Helperclasses;

  namespace WFM.WebControls
  {
      public static class UiHelper_HelpLink
      {
          private const string c_HelpLinkCssClass = "helplink icon-medium icon-main-nav-help";
          private const string c_HelpBasePath = "~/Help/webhelp/";
          private const string c_TopicPrefix = "index.html";
          private const string c_HelpWindowName = "WWHFrame";


          public static MvcHtmlString HelpLink(this UiHelper ui)
          {
              // These five arguments bind to the (name, text, target, onClick) overload, so the
              // topic comes from ViewBag.HelpTopic.
              return HelpLink(ui, "help", "", c_HelpWindowName, "window.open('', 'WWHFrame').focus();");
          }


          public static MvcHtmlString HelpLink(this UiHelper ui, string text, string helpTopicID, string cssClass = null)
          {
              string href = ui.Url.Content(HelpLinkURL(helpTopicID));

              // The named arguments select the private eight-parameter overload, so the link keeps
              // the caller's cssClass in place of the default help icon classes.
              return HelpLink(ui, "help_" + helpTopicID, text, c_HelpWindowName, href: href, onClick: "window.open('', 'WWHFrame').focus();", htmlAttributes: null, cssClass: cssClass);
          }


          public static MvcHtmlString HelpLink(this UiHelper ui, string name, string text, string target, string onClick = null, object htmlAttributes = null)
          {
              string href = ui.Url.Content(HelpLinkURL(ui.Html.ViewBag.HelpTopic));

              return HelpLink(ui, name, text, target, href, onClick, htmlAttributes, c_HelpLinkCssClass);
          }


          public static string HelpLinkUrl(this UiHelper ui, string helpTopicID)
          {
              return ui.Url.Content(HelpLinkURL(helpTopicID));
          }


          /// <summary>
          /// Looks up a public field whose name equals the topic ID. A topic "X" whose field holds
          /// "abc" gives "~/Help/webhelp/index.html#abc". A blank ID, an unknown name, or a field
          /// value that is blank or not a string gives "~/Help/webhelp/index.html" with no
          /// fragment.
          /// </summary>
          private static string HelpLinkURL(string helpTopicID)
          {
              string topicUrl = "";
              if (!string.IsNullOrWhiteSpace(helpTopicID))
              {
                  FieldInfo helpField = typeof(WebHelpTopics).GetField(helpTopicID);

                  if (helpField != null)
                  {
                      topicUrl = helpField.GetValue(null) as string;
                  }
              }

              return c_HelpBasePath + c_TopicPrefix + (!string.IsNullOrWhiteSpace(topicUrl) ? ("#" + topicUrl) : "");
          }


          private static MvcHtmlString HelpLink(this UiHelper ui, string name, string text, string target, string href, string onClick, object htmlAttributes, string cssClass)
          {
              TagBuilder link = CreateLinkElement(ui, name, text, target, href, htmlAttributes, cssClass);

              if (String.IsNullOrWhiteSpace(onClick))
              {
                  onClick = "FieldsCore.buttonOnClick(this)";
              }

              // A trailing semicolon is trimmed before one is appended, so "f();" becomes
              // "javascript: f();". MergeAttribute keeps an existing onclick, so one passed in
              // htmlAttributes wins.
              link.MergeAttribute("onclick", string.Format("javascript: {0};", onClick.Trim().TrimEnd(';')));


              return new MvcHtmlString(link.ToString());
          }


          private static TagBuilder CreateLinkElement(UiHelper ui, string name, string text, string target, string href, object htmlAttributes, string cssClass)
          {
              string id = ui.Html.GetNameFromScope(name);
              TagBuilder tagBuilder = new TagBuilder("a");
              tagBuilder.GenerateId(id);
              tagBuilder.MergeAttribute("name", id);
              tagBuilder.MergeAttribute("target", target);
              tagBuilder.MergeAttribute("href", href);

              foreach (var pair in Conversion.GetObjectValues(htmlAttributes))
              {
                  // A disabled value of false is skipped, because any disabled attribute in the
                  // markup would disable the link.
                  if (pair.Key != "disabled" || !object.Equals(pair.Value, false))
                  {
                      // Underscores become hyphens, so data_x renders as data-x. The id, name,
                      // target and href merged above are not overwritten.
                      tagBuilder.MergeAttribute(pair.Key.Replace('_', '-'), (pair.Value ?? string.Empty).ToString());
                  }
              }

              tagBuilder.InnerHtml = text;

              if (!string.IsNullOrWhiteSpace(cssClass)) { tagBuilder.AddCssClass(cssClass); }

              return tagBuilder;
          }
      }
  }
