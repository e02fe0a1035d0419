<%@ Application Codebehind="Global.asax.cs" Inherits="WFMWeb.MvcApplication" Language="C#" %>
