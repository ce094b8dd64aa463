/*
 * Turns a DataTable into a list of rows, where each row is a dictionary from column name to the
 * value's string form. Datatable2Json serializes that list as a JSON array, so a table with
 * columns Id and Name and one row (1, "A") becomes [{"Id":"1","Name":"A"}]. BindJsonData1 puts the
 * same list under "Rows" in a Hashtable next to "BindKey", and its three-argument overload also
 * adds "Datetime". The other types declare no members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;

namespace BaseC
{
    public class EMRHeader { }

    public class ParseData { }

    public class User { }

    public static class Parser
    {
        public static string Datatable2Json(DataTable dt)
        {
            return new JavaScriptSerializer().Serialize(Rows(dt));
        }

        public static Hashtable BindJsonData1(DataTable dt, string sBindKey)
        {
            Hashtable data = new Hashtable();
            data.Add("BindKey", sBindKey);
            data.Add("Rows", Rows(dt));
            return data;
        }

        public static Hashtable BindJsonData1(DataTable dt, string sBindKey, string sDateTime)
        {
            Hashtable data = BindJsonData1(dt, sBindKey);
            data.Add("Datetime", sDateTime);
            return data;
        }

        private static List<Dictionary<string, string>> Rows(DataTable dt)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, string> row = new Dictionary<string, string>();
                foreach (DataColumn dc in dt.Columns)
                {
                    // Convert.ToString gives an empty string for DBNull, so JSON cannot tell a
                    // null cell from an empty one, and numbers and dates follow the current
                    // culture.
                    row.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                }
                rows.Add(row);
            }
            return rows;
        }
    }
}
