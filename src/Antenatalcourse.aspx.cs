/*
 * Answers callback requests from a page that runs inside an iframe for a patient's antenatal
 * course record. Page_Load reads a '^'-separated command from the "arrParam" request value and
 * rejoins it with '~'. Function_Callignor then passes the first part as a handler name, with up to
 * four arguments, to one of the handler methods. Each handler calls one branch of the
 * pKG_ANTENATALCOURSE stored procedure through the static GetDataset helpers, serialises the
 * returned rows to JSON, and writes back a script block that hands that JSON to a function on
 * window.frameElement. The static connection string and the ds field are shared across these
 * calls, and Page_Load must set the connection string before any GetDataset call runs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using System.Linq.Expressions;
using System.Web.UI.WebControls.WebParts;
using System.Collections;
public partial class EMR_AntenatalCourse : System.Web.UI.Page
{
    /// <summary>
    /// Holds the last result set loaded by a handler; every handler overwrites it, and it lives
    /// only for the current page request.
    /// </summary>
    DataSet ds;
    DAL dl = new DAL();
    BaseC.EMRHeader objEH = new BaseC.EMRHeader();
    BaseC.ParseData bsObj;
    BaseC.User bsUser = new BaseC.User();
    ChartClass.ChartInfo objChartInfo = new ChartClass.ChartInfo();
    ChartInterface ObjIntf;
    ChartClass ObjChartCls = new ChartClass();
    /// <summary>
    /// Static, so one value is shared by every request in the application; it is reassigned from
    /// the "EMR" connection string on each Page_Load, and the static GetDataset helpers read it,
    /// which is why they need Page_Load to have run first.
    /// </summary>
    public static string sConnection = null;

    /// <summary>
    /// Entry point for every callback: it builds the argument string, dispatches it, and writes the
    /// handler's output straight into the response body.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        sConnection = System.Configuration.ConfigurationManager.ConnectionStrings["EMR"].ConnectionString;
        // Request.Params searches the query string, form fields, cookies and server variables, so
        // arrParam may arrive by GET or POST; RaiseCallEvent splits it at once, so it must be
        // present.
        arrParam = Request.Params["arrParam"];
        Property_Arguments = RaiseCallEvent();
        // Appending four '~' guarantees at least five parts, so the indexes below never run past
        // the array; for example "Load_AN~123~U1" becomes "Load_AN~123~U1~~~~", giving
        // ["Load_AN","123","U1","","","",""], so the last two arguments are empty strings.
        string[] sArg = (Property_Arguments + "~~~~").Split('~');
        // Each argument is wrapped in a one-element array because Function_Callignor takes object
        // arrays and reads element 0; a sixth '~' part, if present, lands in sArg[5] and is
        // dropped.
        Response.Write(Function_Callignor(sArg[0], new object[] { sArg[1] }, new object[] { sArg[2] }, new object[] { sArg[3] }, new object[] { sArg[4] }));
    }

    /// <summary>
    /// Runs one branch of the antenatal course procedure, with every caller-supplied pair added as
    /// a VarChar input, and returns all of its result sets. paramValue must be at least as long as
    /// paramName, because the two arrays are paired by index.
    /// </summary>
    public static DataSet GetDataset(string SPName, string[] paramName, string[] paramValue)
    {
        SqlConnection con = default(SqlConnection);
        SqlCommand objCommand = default(SqlCommand);
        DataSet dsDataSet = default(DataSet);

        dsDataSet = new DataSet();

        con = new SqlConnection();

        con.ConnectionString = sConnection;

        objCommand = new SqlCommand();
        objCommand.Connection = con;
        // Every call goes through the same procedure; the branch is chosen by the @sProc_Name
        // value below, for example SPName "GetData" becomes "pKG_ANTENATALCOURSE_GetData".
        objCommand.CommandText = "pKG_ANTENATALCOURSE";
        // These three NVarChar(500) parameters are sent as InputOutput on every call, ahead of the
        // caller's own parameters.
        objCommand.Parameters.Add(("@sErrorText"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sSysDate"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sSysDateTime"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sProc_Name"), SqlDbType.NVarChar, 100);
        objCommand.Parameters["@sProc_Name"].Value = "pKG_ANTENATALCOURSE_" + SPName;
        objCommand.CommandType = CommandType.StoredProcedure;

        int i;
        // Pairs names and values by position; each value goes through ToString, so a null entry in
        // paramValue throws before the procedure is called.
        for (i = 0; i <= paramName.Length - 1; i++)
        {
            objCommand.Parameters.Add(paramName[i], SqlDbType.VarChar).Value = paramValue[i].ToString();
        }

        SqlDataAdapter objAdapter = new SqlDataAdapter(objCommand);
        // SqlDataAdapter.Fill opens the closed connection itself and closes it again afterwards,
        // so no explicit Open or Close is needed here; each result set becomes one table in
        // dsDataSet.
        objAdapter.Fill(dsDataSet);

        return dsDataSet;
    }

    /// <summary>
    /// Same call as GetDataset, plus a second group of parameters sent as NVarChar(500) InputOutput
    /// with their values passed as given, not converted through ToString.
    /// </summary>
    public static DataSet GetDataset_Fourparam(string SPName, string[] paramName1, string[] paramValue1, string[] paramName2, string[] paramValue2)
    {
        SqlConnection con = default(SqlConnection);
        SqlCommand objCommand = default(SqlCommand);
        DataSet dsDataSet = default(DataSet);

        dsDataSet = new DataSet();

        con = new SqlConnection();

        con.ConnectionString = sConnection;

        objCommand = new SqlCommand();
        objCommand.Connection = con;
        objCommand.CommandText = "pKG_ANTENATALCOURSE";
        objCommand.Parameters.Add(("@sErrorText"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sSysDate"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sSysDateTime"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sProc_Name"), SqlDbType.NVarChar, 100);
        objCommand.Parameters["@sProc_Name"].Value = "pKG_ANTENATALCOURSE_" + SPName;
        objCommand.CommandType = CommandType.StoredProcedure;

        int i;
        for (i = 0; i <= paramName1.Length - 1; i++)
        {
            objCommand.Parameters.Add(paramName1[i], SqlDbType.VarChar).Value = paramValue1[i].ToString();
        }
        int j;
        for (j = 0; j <= paramName2.Length - 1; j++)
        {
            // The parameter is added and then looked up again by name to set its direction, so a
            // name repeated in paramName2 would resolve to the first parameter with that name.
            objCommand.Parameters.Add(paramName2[j], SqlDbType.NVarChar, 500).Value = paramValue2[j];
            objCommand.Parameters[paramName2[j]].Direction = ParameterDirection.InputOutput;
        }

        SqlDataAdapter objAdapter = new SqlDataAdapter(objCommand);
        objAdapter.Fill(dsDataSet);
        return dsDataSet;
    }

    /// <summary>
    /// Same as GetDataset_Fourparam, with a third group of plain VarChar inputs added after the
    /// InputOutput group; each name array is paired with its value array by index.
    /// </summary>
    public static DataSet GetDataset_Fiveparam(string SPName, string[] paramName1, string[] paramValue1, string[] paramName2, string[] paramValue2, string[] paramName3, string[] paramValue3)
    {
        SqlConnection con = default(SqlConnection);
        SqlCommand objCommand = default(SqlCommand);
        DataSet dsDataSet = default(DataSet);

        dsDataSet = new DataSet();

        con = new SqlConnection();

        con.ConnectionString = sConnection;

        objCommand = new SqlCommand();
        objCommand.Connection = con;
        objCommand.CommandText = "pKG_ANTENATALCOURSE";
        objCommand.Parameters.Add(("@sErrorText"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sSysDate"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sSysDateTime"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sProc_Name"), SqlDbType.NVarChar, 100);
        objCommand.Parameters["@sProc_Name"].Value = "pKG_ANTENATALCOURSE_" + SPName;
        objCommand.CommandType = CommandType.StoredProcedure;

        int i;
        for (i = 0; i <= paramName1.Length - 1; i++)
        {
            objCommand.Parameters.Add(paramName1[i], SqlDbType.VarChar).Value = paramValue1[i].ToString();
        }
        int j;
        for (j = 0; j <= paramName2.Length - 1; j++)
        {
            objCommand.Parameters.Add(paramName2[j], SqlDbType.NVarChar, 500).Value = paramValue2[j];
            objCommand.Parameters[paramName2[j]].Direction = ParameterDirection.InputOutput;
        }
        int k;
        for (k = 0; k <= paramName3.Length - 1; k++)
        {
            objCommand.Parameters.Add(paramName3[k], SqlDbType.VarChar).Value = paramValue3[k].ToString();
        }
        SqlDataAdapter objAdapter = new SqlDataAdapter(objCommand);
        objAdapter.Fill(dsDataSet);
        // Clearing after Fill detaches the parameters from this command once the result sets are
        // in dsDataSet; the returned data is unaffected.
        objCommand.Parameters.Clear();
        return dsDataSet;
    }

    /// <summary>
    /// Same pattern, with groups two, three and four all added as NVarChar(500) InputOutput
    /// parameters after the VarChar inputs of group one.
    /// </summary>
    public static DataSet GetDataset_Sixparam(string SPName, string[] paramName1, string[] paramValue1, string[] paramName2, string[] paramValue2, string[] paramName3, string[] paramValue3, string[] paramName4, string[] paramValue4)
    {
        SqlConnection con = default(SqlConnection);
        SqlCommand objCommand = default(SqlCommand);
        DataSet dsDataSet = default(DataSet);

        dsDataSet = new DataSet();

        con = new SqlConnection();

        con.ConnectionString = sConnection;

        objCommand = new SqlCommand();
        objCommand.Connection = con;
        objCommand.CommandText = "pKG_ANTENATALCOURSE";
        objCommand.Parameters.Add(("@sErrorText"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sSysDate"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sSysDateTime"), SqlDbType.NVarChar, 500).Direction = ParameterDirection.InputOutput;
        objCommand.Parameters.Add(("@sProc_Name"), SqlDbType.NVarChar, 100);
        objCommand.Parameters["@sProc_Name"].Value = "pKG_ANTENATALCOURSE_" + SPName;
        objCommand.CommandType = CommandType.StoredProcedure;

        int i;
        for (i = 0; i <= paramName1.Length - 1; i++)
        {
            objCommand.Parameters.Add(paramName1[i], SqlDbType.VarChar).Value = paramValue1[i].ToString();
        }
        int j;
        for (j = 0; j <= paramName2.Length - 1; j++)
        {
            objCommand.Parameters.Add(paramName2[j], SqlDbType.NVarChar, 500).Value = paramValue2[j];
            objCommand.Parameters[paramName2[j]].Direction = ParameterDirection.InputOutput;
        }
        int k;
        for (k = 0; k <= paramName3.Length - 1; k++)
        {
            objCommand.Parameters.Add(paramName3[k], SqlDbType.NVarChar, 500).Value = paramValue3[k];
            objCommand.Parameters[paramName3[k]].Direction = ParameterDirection.InputOutput;
        }
        int l;
        for (l = 0; l <= paramName4.Length - 1; l++)
        {
            objCommand.Parameters.Add(paramName4[l], SqlDbType.NVarChar, 500).Value = paramValue4[l];
            objCommand.Parameters[paramName4[l]].Direction = ParameterDirection.InputOutput;
        }
        SqlDataAdapter objAdapter = new SqlDataAdapter(objCommand);
        objAdapter.Fill(dsDataSet);
        objCommand.Parameters.Clear();
        return dsDataSet;
    }

    private static string JsonForScript(string json)
    {
        return json == null ? json : json.Replace("<", "\\u003c");
    }

    /// <summary>
    /// Maps a handler name from the request onto the matching method and returns that method's
    /// output, which is then written to the response.
    /// </summary>
    public string Function_Callignor(string Function_Name, object[] paramValue1, object[] paramValue2, object[] paramValue3, object[] paramValue4)
    {
        string sReturn = "";


        // Names are matched case-sensitively; an unknown or empty name matches no case and leaves
        // sReturn as "", so the response body is empty.
        switch (Function_Name)
        {
            case "Load_AN":
                sReturn = Load_AN(paramValue1[0].ToString(), paramValue2[0].ToString(), paramValue3[0].ToString(),
                paramValue4[0].ToString());
                break;

            case "FillCourseDetails":
                sReturn = FillCourseDetails(paramValue1[0].ToString(), paramValue2[0].ToString(), paramValue3[0].ToString(),
                paramValue4[0].ToString());
                break;

            case "SaveCourseDetails":
                sReturn = SaveCourseDetails(paramValue1[0].ToString(), paramValue2[0].ToString(), paramValue3[0].ToString()
                , paramValue4[0].ToString());
                break;

            case "ClearValue":
                sReturn = ClearValue(paramValue1[0].ToString(), paramValue2[0].ToString());
                break;

            case "Editrow":
                sReturn = Editrow(paramValue1[0].ToString(), paramValue2[0].ToString(), paramValue3[0].ToString());
                break;

            case "addRow":
                sReturn = addRow(paramValue1[0].ToString(), paramValue2[0].ToString(), paramValue3[0].ToString());
                break;
            case "deleteRow":
                sReturn = deleteRow(paramValue1[0].ToString(), paramValue2[0].ToString());
                break;

            case "LoadPreviousDetails":
                sReturn = LoadPreviousDetails(paramValue1[0].ToString(), paramValue2[0].ToString(), paramValue3[0].ToString(),
                paramValue4[0].ToString());
                break;
        }

        return sReturn;
    }

    /// <summary>
    /// Loads the patient's record view: the procedure's result sets are turned into one XML string,
    /// which is handed to createViewObj on the hosting frame element.
    /// </summary>
    public string Load_AN(string Pt_No, string User_Cd, string arguments, string Key)
    {
        string Script = "";

        const string spName = "GetData";

        string[] paramName = { "Pt_No", "@USER_CD", "@NSPARSEURL", "OPN_KEY" };
        // The user code sent to the procedure comes from Session["USER_CD"], not from the User_Cd
        // argument, so a session without that key throws here.
        string[] paramValue = { Pt_No, Session["USER_CD"].ToString(), Request.Url.ToString(), Key };

        ds = GetDataset(spName, paramName, paramValue);

        // GetXml returns a string, so serialising it yields a quoted JSON string literal; in the
        // browser vs is therefore XML text, not a parsed object.
        Script = "<script>" + "var vs = " + JsonForScript(new JavaScriptSerializer().Serialize(ds.GetXml())) + ";\r\n";
        Script += "window.frameElement.createViewObj(vs);\r\n";

        return Script + "</script>";
    }

    /// <summary>
    /// Fetches the course and previous-pregnancy tables and sends them to setData on the frame
    /// element as an object with optional "Table1" and "Table2" keys.
    /// </summary>
    public string FillCourseDetails(string Ptno, string User_Cd, string arguments, string Key)
    {
        string resturn = "";
        var Mode = HttpContext.Current.Request.Params["Mode"];
        string spName = "FILLCOURSE";
        // The request's "Mode" value picks the branch: "PREVIOUS" gives FILLPREVIOUSCOURSE, and
        // any other value, or none, gives FILLCOURSE.
        if (Mode == "PREVIOUS")
        {
            spName = "FILLPREVIOUSCOURSE";
        }
        string[] paramName = { "Pt_No", "@USER_CD", "@NSPARSEURL", "OPN_KEY" };
        string[] paramValue = { Ptno, Session["USER_CD"].ToString(), Request.Url.ToString(), Key };
        var url = Request.Url.ToString();
        string[] temp;
        temp = url.Split('/');
        if (temp[3].ToUpper() == "ANTENATALPRINTVIEW")
        {
            spName = "FILLCOURSEALL";
            if (Mode == "PREVIOUS")
            {
                spName = "FILLPREVIOUSCOURSEALL";
            }
        }
        ds = GetDataset(spName, paramName, paramValue);


        JavaScriptSerializer serializer = new JavaScriptSerializer();
        Hashtable result;
        result = new Hashtable();
        // When there is at least one table, the code also reads Tables[1], so the procedure must
        // return two result sets whenever it returns any; a key is added only when its table has
        // rows.
        if (ds.Tables.Count > 0)
        {
            if (ds.Tables[0].Rows.Count > 0)
            {
                result.Add("Table1", BaseC.Parser.BindJsonData1(ds.Tables[0], "PREV_PREG_DET.PT_NO"));
            }
            if (ds.Tables[1].Rows.Count > 0)
            {
                result.Add("Table2", BaseC.Parser.BindJsonData1(ds.Tables[1], "AN_COURSE_DET.AC_GESTAGE"));
            }
        }
        // An empty Hashtable serialises to "{}", so the frame receives an empty object when no
        // rows came back.
        resturn = serializer.Serialize(result);

        string vJson = JsonForScript(resturn);
        string Script = "";

        Script = "<script>";
        Script += "var vs =" + vJson + ";";
        Script += "window.frameElement.setData(vs);";

        Script = Script + "</script>";
        return Script;
    }

    /// <summary>
    /// Loads earlier antenatal course entries and passes them to setData, using the same "Table1"
    /// shape as FillCourseDetails.
    /// </summary>
    public string LoadPreviousDetails(string Ptno, string User_Cd, string arguments, string Key)
    {
        string resturn = "";

        string spName = "FILLPREV_ANTENATAL_COURSE";

        string[] paramName = { "@PT_NO", "@USER_CD", "@NSPARSEURL", "OPN_KEY" };
        string[] paramValue = { Ptno, Session["USER_CD"].ToString(), Request.Url.ToString(), Key };
        ds = GetDataset(spName, paramName, paramValue);
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        Hashtable result;
        result = new Hashtable();
        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {

            // The "Datetime" column of the first row is passed as an extra argument to the JSON
            // builder; the row-count check above ensures that row exists.
            result.Add("Table1", BaseC.Parser.BindJsonData1(ds.Tables[0], "AN_COURSE_DET.ASSESSMENT_LIST", ds.Tables[0].Rows[0]["Datetime"].ToString()));
        }
        resturn = serializer.Serialize(result);

        string vJson = JsonForScript(resturn);
        string Script = "";

        Script = "<script>";
        Script += "var vs =" + vJson + ";";
        Script += "window.frameElement.setData(vs);";

        Script = Script + "</script>";
        return Script;
    }

    /// <summary>
    /// Runs the CLEARFIELD branch and hands its first result table, as JSON, to ClearValue on the
    /// frame element; the procedure must return at least one table.
    /// </summary>
    public string ClearValue(string Ptno, string User_Cd)
    {
        string spName = "CLEARFIELD";

        string[] paramName = { "Pt_No", "@USER_CD", "@NSPARSEURL" };
        string[] paramValue = { Ptno, Session["USER_CD"].ToString(), Request.Url.ToString() };

        ds = GetDataset(spName, paramName, paramValue);
        string vJson = JsonForScript(BaseC.Parser.Datatable2Json(ds.Tables[0]));

        string Script = "";

        Script = "<script>";
        Script += "var vs =" + vJson + ";";
        Script += "window.frameElement.ClearValue(vs);";

        Script = Script + "</script>";
        return Script;
    }

    public string SaveCourseDetails(string Ptno, string User_Cd, string arguments, string Key)
    {
        string spName = "SAVE";
        string Mode = arguments;
        // Only the exact string "INSERT" selects "SAVENew"; any other value, including an empty
        // one, selects "SAVEEdit".
        if (Mode == "INSERT")
        {
            spName += "New";
        }
        else
        {
            spName += "Edit";
        }

        string[] paramName = { "@PT_NO", "@USER_CD", "@NSPARSEURL", "@MODE", "@STARTOPNKEY", "@GRAVIDA", "@PARA", "@LIVEBIRTH", "@TOTABORTIONS",
                               "@ECTOPIC", "@STILLBIRTHS", "@OTHERDIAGNOSIS", "@WIFEOCCPN", "@HUSOCCPN", "@HUSBANDBG", "@ITEMSLNO", "@ITEMCOLLDATE", "@ITEMGESTAGE_D", "@ITEMGESTAGE_U",
                                "@ITEMURINESUGAR", "@ITEMBP","@ITEMHB", "@ITEMPRESENTATION", "@ITEMFHS","@ITEMODEMA","@ITEMLIQUORSTATE", "@ITEMFUNDALHT", "@ITEMRETURNVISIT", "@ITEMSIGN",
                                "@ITEMWEIGHT", "@ITEMCOMMENTS","@ITEMHIGHRISK", "@REMOVEHISTORY" };

        // Values pair with the names above strictly by position (for example txtComments feeds
        // @OTHERDIAGNOSIS), so inserting or removing one entry shifts every later field. Absent
        // form fields become "", and only "\r\n" pairs in the two comment fields are replaced by a
        // space.
        string[] paramValue = { Ptno, Session["USER_CD"].ToString(), Request.Url.ToString(), Mode, Request.Params["PrevOpnkey"] == null ? "" : Request.Params["PrevOpnkey"],
                                Request.Params["txtGravida"] == null ? "" : Request.Params["txtGravida"], Request.Params["txtPara"] == null ? "" : Request.Params["txtPara"],
                                Request.Params["txtlivebirth"] == null ? "" : Request.Params["txtlivebirth"], Request.Params["txttotabortions"] == null ? "" : Request.Params["txttotabortions"],
                                Request.Params["txtEctopic"] == null ? "" : Request.Params["txtEctopic"],Request.Params["txtStillbirths"] == null ? "" : Request.Params["txtStillbirths"],
                                 Request.Params["txtComments"] == null ? "" : Request.Params["txtComments"].Replace("\r\n", " "),Request.Params["txtwifeoccupation"] == null ? "" : Request.Params["txtwifeoccupation"],
                                Request.Params["txthusoccupation"] == null ? "" : Request.Params["txthusoccupation"],Request.Params["txtHusbandBG"] == null ? "" : Request.Params["txtHusbandBG"],
                                Request.Params["Itemslno"] == null ? "" : Request.Params["Itemslno"],Request.Params["Collectiondate"] == null ? "" : Request.Params["Collectiondate"],
                                Request.Params["txtfootergestageD"] == null ? "" : Request.Params["txtfootergestageD"],Request.Params["txtfootergestageU"] == null ? "" : Request.Params["txtfootergestageU"],
                                Request.Params["ddlFooterUrineSugar"] == null ? "" : Request.Params["ddlFooterUrineSugar"], Request.Params["txtfooterBP"] == null ? "" : Request.Params["txtfooterBP"],
                                Request.Params["txtfooterHb"] == null ? "" : Request.Params["txtfooterHb"], Request.Params["ddlPresentation"] == null ? "" : Request.Params["ddlPresentation"],
                                 Request.Params["txtfooterFHS"] == null ? "" : Request.Params["txtfooterFHS"],Request.Params["txtfooterodema"] == null ? "" : Request.Params["txtfooterodema"],
                                 Request.Params["txtfooterLiquorstatus"] == null ? "" : Request.Params["txtfooterLiquorstatus"],Request.Params["txtfooterFundalht"] == null ? "" : Request.Params["txtfooterFundalht"],
                                Request.Params["txtFooterReturnVisit"] == null ? "" : Request.Params["txtFooterReturnVisit"],Request.Params["txtfooterSignature"] == null ? "" : Request.Params["txtfooterSignature"],
                                 Request.Params["txtfooterWeight"] == null ? "" : Request.Params["txtfooterWeight"],Request.Params["txtFooterComments"] == null ? "" :  Request.Params["txtFooterComments"].Replace("\r\n", " "),
                                  Request.Params["txtFooterHighrisk"] == null ? "" : Request.Params["txtFooterHighrisk"],Request.Params["removedHistory"] == null ? "" : Request.Params["removedHistory"] };


        ds = GetDataset(spName, paramName, paramValue);

        string vJson = JsonForScript(BaseC.Parser.Datatable2Json(ds.Tables[0]));

        // A "Referral" request gets the bare JSON with no script wrapper, so its caller must read
        // the response body directly rather than through the frame element.
        var RequestMode = HttpContext.Current.Request.Params["Mode"];
        if (RequestMode == "Referral")
        {
            return vJson;
        }
        else
        {
            string Script = "";
            Script = "<script>";
            Script += "var vs =" + vJson + ";";
            Script += "window.frameElement.ShowMsgSave(vs);";

            Script = Script + "</script>";
            return Script;
        }
    }

    /// <summary>
    /// Holds the '~'-joined command produced by RaiseCallEvent and split again in Page_Load.
    /// </summary>
    public string Property_Arguments { get; set; }

    /// <summary>
    /// Holds the raw '^'-separated command string taken from the request.
    /// </summary>
    public string arrParam { get; set; }

    /// <summary>
    /// Converts the '^'-separated arrParam into a '~'-separated string. Each case from one to six
    /// parts rejoins all of them, so the result equals arrParam with every '^' replaced by '~'.
    /// </summary>
    public string RaiseCallEvent()
    {
        string[] sCmdArg = arrParam.Split('^');
        string resturn;
        switch (sCmdArg.Length)
        {
            case 1:
                resturn = sCmdArg[0];

                return resturn;

            case 2:
                resturn = sCmdArg[0] + "~" + sCmdArg[1];
                return resturn;

            case 3:
                resturn = sCmdArg[0] + "~" + sCmdArg[1] + "~" + sCmdArg[2];
                return resturn;

            case 4:
                resturn = sCmdArg[0] + "~" + sCmdArg[1] + "~" + sCmdArg[2] + "~" + sCmdArg[3];
                return resturn;

            case 5:
                resturn = sCmdArg[0] + "~" + sCmdArg[1] + "~" + sCmdArg[2] + "~" + sCmdArg[3] + "~" + sCmdArg[4];
                return resturn;

            case 6:
                resturn = sCmdArg[0] + "~" + sCmdArg[1] + "~" + sCmdArg[2] + "~" + sCmdArg[3] + "~" + sCmdArg[4] + "~" + sCmdArg[5];
                return resturn;

            // Seven or more parts keep only the first one, so for example "Load_AN^1^2^3^4^5^6"
            // dispatches Load_AN with four empty arguments.
            default:
                resturn = sCmdArg[0];
                return resturn;
        }
    }

    /// <summary>
    /// Loads the rows for editing and passes the first result table, as JSON, to editrow on the
    /// frame element.
    /// </summary>
    public string Editrow(string Ptno, string User_Cd, string arguments)
    {
        string spName = "EDITROW";

        string[] paramName = { "Pt_No", "USER_CD", "NSPARSEURL" };
        // Unlike the other handlers, the user code here is the User_Cd argument as received from
        // the request, not the session value.
        string[] paramValue = { Ptno, User_Cd, Request.Url.ToString() };

        ds = GetDataset(spName, paramName, paramValue);
        string vJson = JsonForScript(BaseC.Parser.Datatable2Json(ds.Tables[0]));

        string Script = "";

        Script = "<script>";
        Script += "var vs =" + vJson + ";";
        Script += "window.frameElement.editrow(vs);";

        Script = Script + "</script>";
        return Script;
    }

    /// <summary>
    /// Adds one visit row built from the footer input fields and returns the procedure's first
    /// result table to addrow on the frame element.
    /// </summary>
    public string addRow(string Ptno, string User_Cd, string arguments)
    {
        string spName = "ADDROW";


        string[] paramName = { "Pt_No", "USER_CD", "NSPARSEURL", "@ENTRYAR1", "@ENTRYAR2", "@ENTRYAR3", "@ENTRYAR4", "@ENTRYAR5", "@ENTRYAR6", "@ENTRYAR7", "@ENTRYAR8", "@ENTRYAR9"
        , "@ENTRYAR10", "@ENTRYAR11", "@ENTRYAR12", "@ENTRYAR13", "@ENTRYAR14", "@ENTRYAR15", "@ENTRYAR16", "@ENTRYAR17", "@ENTRYAR18"};

        // These pair with @ENTRYAR1 to @ENTRYAR18 by position, in a different field order from
        // SaveCourseDetails: date, weight, BP, both gestation parts, urine sugar, Hb, and so on
        // through OpenKey and the comments, whose "\r\n" pairs become spaces.
        string[] paramValue = { Ptno, Session["USER_CD"].ToString(), Request.Url.ToString(), Request.Params["txtfooterdate"] == null ? "" : Request.Params["txtfooterdate"],
                              Request.Params["txtfooterWeight"] == null ? "" : Request.Params["txtfooterWeight"], Request.Params["txtfooterBP"] == null ? "" : Request.Params["txtfooterBP"]
                            , Request.Params["txtfootergestageD"] == null ? "" : Request.Params["txtfootergestageD"], Request.Params["txtfootergestageU"] == null ? "" : Request.Params["txtfootergestageU"]
                            , Request.Params["ddlFooterUrineSugar"] == null ? "" : Request.Params["ddlFooterUrineSugar"], Request.Params["txtfooterHb"] == null ? "" : Request.Params["txtfooterHb"]
                           ,Request.Params["ddlPresentation"] == null ? "" : Request.Params["ddlPresentation"], Request.Params["txtfooterFHS"] == null ? "" : Request.Params["txtfooterFHS"]
                           ,Request.Params["txtfooterodema"] == null ? "" : Request.Params["txtfooterodema"], Request.Params["txtfooterLiquorstatus"] == null ? "" : Request.Params["txtfooterLiquorstatus"]
                          ,Request.Params["txtfooterFundalht"] == null ? "" : Request.Params["txtfooterFundalht"], Request.Params["txtFooterReturnVisit"] == null ? "" : Request.Params["txtFooterReturnVisit"]
                        ,Request.Params["txtfooterSignature"] == null ? "" : Request.Params["txtfooterSignature"], Request.Params["txtFooterHighrisk"] == null ? "" : Request.Params["txtFooterHighrisk"]
                       ,Request.Params["removedHistory"] == null ? "" : Request.Params["removedHistory"],Request.Params["OpenKey"] == null ? "" : Request.Params["OpenKey"],
                       Request.Params["txtFooterComments"] == null ? "" : Request.Params["txtFooterComments"].Replace("\r\n"," ")};

        ds = GetDataset(spName, paramName, paramValue);
        string vJson = JsonForScript(BaseC.Parser.Datatable2Json(ds.Tables[0]));

        string Script = "";

        Script = "<script>";
        Script += "var vs =" + vJson + ";";
        Script += "window.frameElement.addrow(vs);";

        Script = Script + "</script>";
        return Script;
    }

    /// <summary>
    /// Deletes one visit row, identified by the "deletedslno" and "opnkey" request values, and
    /// sends the result to deleterow on the frame element.
    /// </summary>
    public string deleteRow(string Ptno, string User_Cd)
    {
        string spName = "DELETEROW";
        // These are not defaulted to "" like the form fields elsewhere, so if either is missing
        // its null value reaches GetDataset's ToString call and the request throws before the
        // procedure runs.
        var deletedslno = HttpContext.Current.Request.Params["deletedslno"];
        var opnKey = HttpContext.Current.Request.Params["opnkey"];

        string[] paramName = { "Pt_No", "USER_CD", "NSPARSEURL", "Slno", "@OPNKEY" };

        string[] paramValue = { Ptno, Session["USER_CD"].ToString(), Request.Url.ToString(), deletedslno,opnKey };

        ds = GetDataset(spName, paramName, paramValue);
        string vJson = JsonForScript(BaseC.Parser.Datatable2Json(ds.Tables[0]));

        string Script = "";

        Script = "<script>";
        Script += "var vs =" + vJson + ";";
        Script += "window.frameElement.deleterow(vs);";

        Script = Script + "</script>";
        return Script;
    }
}
