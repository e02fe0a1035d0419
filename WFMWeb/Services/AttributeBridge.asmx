<%@ WebService Language="C#" Class="ASInterfaceBridge.AttributeBridge, WFM.DataService" %>
