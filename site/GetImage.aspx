<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.GetImage" EnableViewState="false" %>
