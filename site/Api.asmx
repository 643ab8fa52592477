<%@ WebService Language="C#" Class="Rallatro.Web.Api.Api" %>
