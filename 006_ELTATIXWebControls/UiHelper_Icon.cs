  /*
   * Renders an icon as a span, or as a class string, that combines the class from IconHelper for
   * the icon with a size class.
   */
  using System.Web;
  using System.Web.Mvc;
  using WFM.CommonHelper.Helperclasses;

  namespace WFM.WebControls
  {
      public static class UiHelper_Icon
      {
          public static IHtmlString Icon(this UiHelper ui, Icons icon, IconSize size, object htmlAttributes = null)
          {
              TagBuilder tag = new TagBuilder("span");
              if (htmlAttributes != null)
              {
                  foreach (var attribute in Conversion.GetObjectValues(htmlAttributes))
                  {
                      // Attribute names are kept exactly as given. Unlike the help link,
                      // underscores are not converted.
                      tag.AddAttribute(attribute.Key, (attribute.Value ?? "").ToString());
                  }
              }

              tag.Classes(IconHelper.GetIconValue(icon), GetIconSizeClass(size));

              return tag.AsHtmlString();
          }


          public static string IconClasses(this UiHelper ui, Icons icon, IconSize size)
          {
              return IconHelper.GetIconValue(icon) + " " + GetIconSizeClass(size);
          }


          private static string GetIconSizeClass(IconSize size)
          {
              switch (size)
              {
                  case IconSize.Tiny: return "icon-tiny";
                  case IconSize.Small: return "icon-small";
                  case IconSize.Medium: return "icon-medium";
                  case IconSize.Large: return "icon-large";

                  // Any size outside the four known values gives no size class.
                  default: return null;
              }
          }
      }
  }
