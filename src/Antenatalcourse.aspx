<%@ Page Language="C#" AutoEventWireup="true" Inherits="EMR_AntenatalCourse" %>
