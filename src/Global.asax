<%@ Application Codebehind="Global.asax.cs" Inherits="WebApiDCS.WebApiApplication" Language="C#" %>
