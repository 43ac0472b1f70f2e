<%@ Page Language="C#" Inherits="FieldUpdater.SharePointRoot.Template.Layouts.GetListData" %>
