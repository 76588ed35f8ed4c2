/*
 * Looks up user and store data through parameterized selects on the database named
 * POSConnectionString. Every public method goes through Select, which builds a new SqlDataSource
 * for each call and reads its rows as a DataView. The user methods each read one column of the
 * user's row, and the menu check counts the user's menu grants.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace mainlib
{
    public class mainfunc
    {
        /// <summary>
        /// names and values are paired by index, so values needs at least as many entries as names,
        /// and each value is bound as a string parameter. The cast holds because a SqlDataSource in
        /// its default DataSet mode returns a DataView.
        /// </summary>
        private DataView Select(string command, string[] names, string[] values)
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["POSConnectionString"];
            SqlDataSource source = new SqlDataSource(setting.ProviderName, setting.ConnectionString, command);
            for (int i = 0; i < names.Length; i++)
            {
                source.SelectParameters.Add(names[i], values[i]);
            }
            return (DataView)source.Select(DataSourceSelectArguments.Empty);
        }
        /// <summary>
        /// column goes into the SQL text as given, so callers pass fixed column names. An unknown
        /// user gives an empty string, and so does a database null, because DBNull prints as empty.
        /// </summary>
        private string SelectUserColumn(string userId, string column)
        {
            DataView dv = Select("select " + column + " from dbo.POS_userdat where USER_ID=@USER_ID", new string[] { "USER_ID" }, new string[] { userId });
            return dv.Count > 0 ? dv[0][0].ToString() : "";
        }
        public string GetUserNO_STORE(string userId)
        {
            return SelectUserColumn(userId, "NO_STORE");
        }
        public string GetUserNO_STORE_HQ(string userId)
        {
            return SelectUserColumn(userId, "NO_STORE_HQ");
        }
        /// <summary>
        /// count(*) yields exactly one row, which is why the first cell is read without checking
        /// the row count. A result above zero means the user holds that menu.
        /// </summary>
        public int CheckUserMenu(string userId, string sel)
        {
            DataView dv = Select("select count(*) from dbo.POS_usermenu where USER_ID=@USER_ID and MENU_ID=@MENU_ID", new string[] { "USER_ID", "MENU_ID" }, new string[] { userId, sel });
            return Convert.ToInt32(dv[0][0]);
        }
        /// <summary>
        /// Fills NM_STORE on the object it is given and returns that same object. When no store has
        /// that number, NM_STORE keeps whatever it already held.
        /// </summary>
        public dblib.cPOS_NM_STORE GetPOS_NM_STORE(dblib.cPOS_NM_STORE store)
        {
            DataView dv = Select("select NM_STORE from dbo.POS_storedat where NO_STORE=@NO_STORE", new string[] { "NO_STORE" }, new string[] { store.NO_STORE });
            if (dv.Count > 0)
            {
                store.NM_STORE = dv[0][0].ToString();
            }
            return store;
        }
    }
}
