<%@ Page Language="C#" Inherits="OldUrlRedirectPage" %>
