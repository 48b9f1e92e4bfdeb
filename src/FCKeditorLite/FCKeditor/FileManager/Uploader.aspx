<%@ Page Language="C#" Inherits="X.FCKeditor.FileManager.Uploader" %>
