<%@ WebService Language="C#" Class="ASDataService.AdminStudioWebSvc, WFM.DataService" %>
