<%@ Application Inherits="Applications.Web.AlarmViewer.MvcApplication" Language="C#" %>
