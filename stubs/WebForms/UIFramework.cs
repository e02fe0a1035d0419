// Stand-in for the UIFramework web-forms controls (a legacy in-house control library that can't be had):
// TextBoxLink and CalendarControl, with the members DataEntryPage uses. Each is a TextBox that renders, after the
// box, a link opening a picker window (a page for TextBoxLink, a month calendar for CalendarControl) that writes
// the chosen value back into the box.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace UIFramework
{
    /// <summary>A text box with a link that opens a picker page in a window; the page sets the box's value.</summary>
    public class TextBoxLink : TextBox
    {
        private readonly string url;
        private readonly string linkText;

        public TextBoxLink(string url, string linkText)
        {
            this.url = url;
            this.linkText = linkText;
        }

        /// <summary>Title of the picker window.</summary>
        public string windowTitle { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!Enabled)
                return;
            string target = url + (url.Contains("?") ? "&" : "?") + "TargetControl=" + HttpUtility.UrlEncode(ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, windowTitle ?? string.Empty);
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format(
                "window.open('{0}', '{1}', 'width=600,height=450,resizable=yes,scrollbars=yes'); return false;",
                HttpUtility.JavaScriptStringEncode(target), HttpUtility.JavaScriptStringEncode(PickerName(windowTitle))));
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText(linkText ?? string.Empty);
            writer.RenderEndTag();
        }

        internal static string PickerName(string title)
        {
            return "picker" + Math.Abs((title ?? string.Empty).GetHashCode());
        }
    }

    /// <summary>A date text box with a link that opens a small month calendar; the picked day fills the box.</summary>
    public class CalendarControl : TextBox
    {
        public string windowTitle { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!Enabled)
                return;
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
            writer.AddAttribute(HtmlTextWriterAttribute.Title, windowTitle ?? string.Empty);
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format(
                "var b=document.getElementById('{0}');var w=window.open('', '{1}', 'width=260,height=260');" +
                "var d=new Date(b.value||Date.now());if(isNaN(d))d=new Date();var y=d.getFullYear(),m=d.getMonth();" +
                "var h='<title>{2}</title><b>'+(m+1)+'/'+y+'</b><br/>';for(var i=1;i<=new Date(y,m+1,0).getDate();i++)" +
                "h+='<a href=\"#\" onclick=\"opener.document.getElementById(\\'{0}\\').value=\\''+(m+1)+'/'+i+'/'+y+'\\';window.close();return false;\">'+i+'</a> ';" +
                "w.document.write(h);w.document.close();return false;",
                ClientID, TextBoxLink.PickerName(windowTitle), HttpUtility.HtmlEncode(windowTitle ?? string.Empty)));
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write("&#128197;");
            writer.RenderEndTag();
        }
    }
}
