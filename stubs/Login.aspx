<%-- Stand-in for the record system's login, which is not rebuilt here: puts ?USER_CD=... into the session. --%>
<%@ Page Language="C#" %>
<% Session["USER_CD"] = Request.Params["USER_CD"]; %>signed in
