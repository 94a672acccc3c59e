<%@ Application Codebehind="Global.asax.cs" Inherits="ellefen.WebApiApplication" Language="C#" %>
