<%@ Control Language="C#" AutoEventWireup="true" Inherits="Rallatro.Web.NotificationBarControl" %>
<dx:ASPxGridView ID="notificationGrid" runat="server" KeyFieldName="Id" Width="100%" OnHtmlRowCreated="notificationGrid_HtmlRowCreated">
    <Columns>
        <dx:GridViewDataTextColumn FieldName="Importance" Caption=" " Width="20px">
            <DataItemTemplate><dx:ASPxImage ID="importanceImage" runat="server" /></DataItemTemplate>
        </dx:GridViewDataTextColumn>
        <dx:GridViewDataTextColumn FieldName="Text" Caption="Уведомление" />
        <dx:GridViewDataDateColumn FieldName="Date" Caption="Дата" Width="110px" PropertiesDateEdit-DisplayFormatString="dd.MM.yyyy HH:mm" />
    </Columns>
</dx:ASPxGridView>
