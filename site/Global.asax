<%@ Application Language="C#" Inherits="Rallatro.Web.Global" %>
