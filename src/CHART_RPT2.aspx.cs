/*
 * Draws a DevExpress web chart of per-date sales amounts or transaction counts for a date range
 * and a store choice. On the first request, Page_Load checks menu access, limits the store lists
 * for users tied to one store, fills cbCOMNO, sets default dates and the chart title, then queries
 * SqlDataSource2 and passes the resulting DataView to GetTimeRptDate. Each postback handler (query
 * button, kind change, label toggle, store change) repeats the same sequence: check that the date
 * span is 0 to 365 days, rebuild the BEGDT, ENDDT and STORE_NO parameters, select, and redraw.
 * GetTimeRptDate clears WebChartControl1 and adds series through DrawChart, SetAxisX and SetAxisY.
 * It uses bars for spans up to seven days and scatter lines for longer ones. Messages reach the
 * browser through showAlert as startup script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using DevExpress.Web.ASPxEditors;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Web;
using DevExpress.Utils;

public partial class CHART_RPT2 : System.Web.UI.Page
{
    /// <summary>
    /// Starts the recursive search at this.Page, so the whole page tree is scanned. Returns null
    /// when no control of type T has a matching ID.
    /// </summary>
    public T FindControl<T>(string id)
    where T : System.Web.UI.Control
    {
        return FindControl<T>(this.Page, id);
    }

    // find control recursive
    public static T FindControl<T>(System.Web.UI.Control startingControl, string id)
    where T : System.Web.UI.Control
    {
        // Depth-first scan. A child of type T is tested by ID only, and its own children are never
        // searched. A child of any other type is descended into, so an ASPxComboBox inside a Panel
        // is still found. The first match ends the loop.
        T found = default(T);

        // With no children the loop is skipped and default(T) is returned, which is null because T
        // is constrained to Control.
        int controlCount = startingControl.Controls.Count;

        if (controlCount > 0)
        {
            for (int i = 0; i < controlCount; i++)
            {
                System.Web.UI.Control activeControl = startingControl.Controls[i];
                if (activeControl is T)
                {
                    found = startingControl.Controls[i] as T;

                    // The comparison ignores case, so an id of "CBCOMNO" matches a control whose
                    // ID is "cbCOMNO". On a mismatch, found is reset so a non-matching control of
                    // type T is never returned.
                    if (string.Compare(id, found.ID, true) == 0)
                        break;
                    else
                        found = default(T);
                }
                else
                {
                    found = FindControl<T>(activeControl, id);
                    // A null result from the subtree means nothing matched there, so scanning
                    // moves on to the next sibling.
                    if (found != null)
                        break;
                }
            }
        }

        return found;
    }
    public void showAlert(string mesg)
    {
        // The message is placed between single quotes inside a JavaScript alert call exactly as
        // given. Because the key "ALERT" and the page type are fixed, ScriptManager keeps only the
        // first alert registered in a request.
        System.Web.UI.ScriptManager.RegisterStartupScript(this,
            this.GetType(), "ALERT", "alert('" + mesg + "');", true);
    }
    /// <summary>
    /// Sets every series currently on WebChartControl1 from cbShowLabels: labels on when checked,
    /// off otherwise. The crosshair gets the opposite setting, so labels and crosshair are never
    /// enabled together. DrawChart calls this after each new series, so earlier series are set
    /// again each time.
    /// </summary>
    public void PerformShowLabelsAction()
    {
        // Show or hide Point Labels.
        foreach (Series series in WebChartControl1.Series)
        {
            series.LabelsVisibility = cbShowLabels.Checked
                ? DefaultBoolean.True : DefaultBoolean.False;
        }
        // Enable or disable crosshairs.
        WebChartControl1.CrosshairEnabled = cbShowLabels.Checked ? DevExpress.Utils.DefaultBoolean.False : DevExpress.Utils.DefaultBoolean.True;
    }
    /// <summary>
    /// Adds a new ChartTitle to control.Titles without removing existing ones, so each call stacks
    /// another title. Page_Load calls it only on the first, non-postback request.
    /// </summary>
    public void SetChartTitle(WebChartControl control, bool isVisible, string text, bool isWordWrop, int maxLineCount, StringAlignment alignment, ChartTitleDockStyle dock, bool isAntialiasing, Font font, Color textColor, int indent)
    {
        ChartTitle title = new ChartTitle();
        title.Visible = isVisible;//是否顯示
        title.Text = text;//標題文字
        title.WordWrap = isWordWrop;//是否自動換行
        title.MaxLineCount = maxLineCount;//如果自動換行功能打開,標題的最大行數
        title.Alignment = alignment;
        title.Dock = dock;
        title.Antialiasing = isAntialiasing;//平滑圖表區外觀
        title.Font = font; //字體格式跟大小
        title.TextColor = textColor;//文字顏色
        title.Indent = indent;//縮進的大小

        control.Titles.Add(title);
    }
    /// <summary>
    /// Creates one series named name, bound to table, with argumentMember as the X field and
    /// valueMember as its single value field, and appends it to control. Existing series stay, so
    /// the caller must clear the chart before a fresh drawing.
    /// </summary>
    public void DrawChart(WebChartControl control, string name, ViewType type, DataTable table, string argumentMember, string valueMember)
    {
        Series series = new Series(name, type);
        series.DataSource = table;
        series.ArgumentDataMember = argumentMember;
        series.ValueDataMembers.AddRange(new string[] { valueMember });
        control.Series.Add(series);

        PerformShowLabelsAction();
    }
    public void SetAxisX(WebChartControl control, bool isVisible, System.Drawing.StringAlignment aligment, string text, Color color, bool isAntialiasing, Font font)
    {
        // The cast assumes the chart's diagram is an XYDiagram, which matches the Bar and
        // ScatterLine series that DrawChart adds. Every caller in this page runs DrawChart before
        // this method.
        XYDiagram diagram = (XYDiagram)control.Diagram;
        diagram.AxisX.Title.Visible = isVisible;
        diagram.AxisX.Title.Alignment = StringAlignment.Far;//靠右
        diagram.AxisX.Title.Text = text;
        diagram.AxisX.Title.TextColor = color;
        diagram.AxisX.Title.Antialiasing = isAntialiasing;
        diagram.AxisX.Title.Font = font; 
    }
    public void SetAxisY(WebChartControl control, bool isVisible, System.Drawing.StringAlignment aligment, string text, Color color, bool isAntialiasing, Font font)
    {
        // Same cast as SetAxisX. The callers put the summed total or count inside the title text,
        // for example "金額(1500)" when the amounts add up to 1500.
        XYDiagram diagram = (XYDiagram)control.Diagram;
        diagram.AxisY.Title.Visible = isVisible;
        diagram.AxisY.Title.Alignment = aligment;
        diagram.AxisY.Title.Text = text;
        diagram.AxisY.Title.TextColor = color;
        diagram.AxisY.Title.Antialiasing = isAntialiasing;
        diagram.AxisY.Title.Font = font;
    }
    /// <summary>
    /// Rebuilds the chart from dvRPT2TIME. COMNO "98" draws one series per comcode found in the
    /// data; any other code draws a single series for the rows with that comcode. KIND "金額" plots
    /// sale_amount, and any other KIND plots trn_count. If both sums are zero, or any step throws,
    /// the same alert is shown and the method returns.
    /// </summary>
    public void GetTimeRptDate(string beg_date, string end_date, string KIND, string COMNO, DataView dvRPT2TIME)
    {
        mainlib.mainfunc cls_comm = new mainlib.mainfunc();

        // DrawChart only appends, so the chart is emptied first. Otherwise series from an earlier
        // drawing would sit alongside the new ones.
        WebChartControl1.Series.Clear();


        DateTime date1 = Convert.ToDateTime(deBEGDT.Text);
        DateTime date2 = Convert.ToDateTime(deENDDT.Text);
        // The span comes from the date editors' text, not from the string arguments. Only whole
        // days count, via TimeSpan.Days. For example, a start at midnight and an end at midnight
        // seven days later gives 7, which still draws bars; eight days gives 8, which draws
        // scatter lines.
        TimeSpan sp = new TimeSpan(date2.Ticks - date1.Ticks);
        int date_day = sp.Days;


        #region //DevExpress.XtraCharts +++++真實資料圖表+++++
        if (COMNO == "98")
        {
            int customerCount = 0;
            int total = 0;
            try//20150623 14:02
            {
                // dv, dv1 and dv2 all point to the same DataView as dvRPT2TIME, because DataView
                // is a reference type. Each RowFilter assignment therefore replaces the previous
                // one on the caller's view, and ToTable is called right after each to capture the
                // filtered rows.
                DataView dv = dvRPT2TIME;
                // Rows with comcode 99 are excluded from both the totals and the per-store drawing
                // in this branch.
                dv.RowFilter = " not comcode in ('99')";
                DataTable oTbl = dv.ToTable();
                foreach (DataRow dr in oTbl.Rows)
                {
                    foreach (DataColumn dc in oTbl.Columns)
                    {
                        //判斷客數終計
                        if (dc.ColumnName == "trn_count")
                        {
                            // A DBNull count prints as an empty string, so int.Parse throws and
                            // control goes to the catch block, which shows the no-sales alert.
                            customerCount = customerCount + int.Parse(dr[dc].ToString());
                        }
                        //判斷營業額
                        if (dc.ColumnName == "sale_amount")
                        {
                            // Each amount is rounded to an int before summing, using
                            // Convert.ToInt32's round-half-to-even. For example, 10.5 becomes 10
                            // and 11.5 becomes 12. The total is the sum across all stores, not one
                            // store.
                            total = total + System.Convert.ToInt32(System.Convert.ToDecimal(dr[dc].ToString()));
                        }
                    }
                }
                // Both sums at zero means nothing to plot. The chart was already cleared above, so
                // it stays empty behind the alert.
                if (customerCount == 0 && total == 0)
                {
                    showAlert("無業績");                   
                    return;
                }


                DataView dv1 = dvRPT2TIME;
                dv1.RowFilter = " not comcode in ('99')";
                DataTable UC_data1 = dv1.ToTable();
                //UC_printR0710Bth 會變成有幾個一樣的comcode就畫幾次圖
                List<string> _comcode = new List<string>();
                // t1 holds only the previous row's comcode, so only consecutive repeats are
                // dropped. Rows A, A, B give [A, B], while A, B, A give [A, B, A] and draw A
                // twice. Because t1 starts empty, an empty comcode in the first rows is never
                // added.
                string t1 = string.Empty;

                // A)把不重複的comcode裝入_comcode
                //防止 取不到資料
                foreach (DataRow row1 in UC_data1.Rows)
                {
                    foreach (DataColumn dc1 in UC_data1.Columns)
                    {
                        if (dc1.ColumnName == "comcode")
                        {
                            string sComcode = row1[dc1].ToString();
                            if (sComcode != t1)
                            {
                                _comcode.Add(sComcode);
                                t1 = sComcode;
                            }
                        }
                    }
                }
                // B) 一個comcode才把一個comcode資料表拿出來畫
                {
                    string stag = string.Empty;
                    string stag_text = string.Empty;
                    for (int j = 0; j < _comcode.Count; j++)
                    {
                        // Each code is looked up through GetPOS_NM_STORE, and the returned
                        // NM_STORE becomes the series name shown in the legend.
                        stag = _comcode[j];

                        //找出所屬門市名稱
                        dblib.cPOS_NM_STORE wsCls_storedat = new dblib.cPOS_NM_STORE();
                        wsCls_storedat.MsgId = "";
                        wsCls_storedat.NO_STORE = stag;
                        wsCls_storedat.NM_STORE = "";
                        wsCls_storedat.KEY_TEXT = "";
                        wsCls_storedat = cls_comm.GetPOS_NM_STORE(wsCls_storedat);
                        stag_text = wsCls_storedat.NM_STORE;

                        #region //將資料填入CHART控制項
                        {
                            DataView dv2 = dvRPT2TIME;
                            // Narrows the shared view to the current comcode; the code value is
                            // inserted into the filter text between single quotes.
                            dv2.RowFilter = " comcode='" + _comcode[j] + "'";
                            DataTable UC_data = dv2.ToTable();
                            // The axis titles are set again on every pass with the same text, so
                            // the last pass leaves them unchanged. The Y title shows the all-store
                            // total rather than this store's own sum.
                            if (date_day <= 7)//如果是區間是七天以內
                            {
                                if (KIND == "金額")
                                {
                                    DrawChart(WebChartControl1, stag_text, ViewType.Bar, UC_data, "sys_date", "sale_amount");
                                    SetAxisX(WebChartControl1, true, System.Drawing.StringAlignment.Center, " 日期", System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                                    SetAxisY(WebChartControl1, true, System.Drawing.StringAlignment.Center, string.Format("金額({0})", total) , System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                                }
                                else
                                {
                                    //2019/04/24 改 客數
                                    DrawChart(WebChartControl1, stag_text, ViewType.Bar, UC_data, "sys_date", "trn_count");
                                    SetAxisX(WebChartControl1, true, System.Drawing.StringAlignment.Center, "日期", System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                                    SetAxisY(WebChartControl1, true, System.Drawing.StringAlignment.Center, string.Format("客數({0})", customerCount) , System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                                }
                            }
                            else
                            {
                                if (KIND == "金額")
                                {
                                    DrawChart(WebChartControl1, stag_text, ViewType.ScatterLine, UC_data, "sys_date", "sale_amount");
                                    SetAxisX(WebChartControl1, true, System.Drawing.StringAlignment.Center, " 日期", System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                                    SetAxisY(WebChartControl1, true, System.Drawing.StringAlignment.Center, string.Format("金額({0})", total) , System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                                }
                                else
                                {
                                    //2019/04/24 改 客數
                                    DrawChart(WebChartControl1, stag_text, ViewType.ScatterLine, UC_data, "sys_date", "trn_count");
                                    SetAxisX(WebChartControl1, true, System.Drawing.StringAlignment.Center, "日期", System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                                    SetAxisY(WebChartControl1, true, System.Drawing.StringAlignment.Center, string.Format("客數({0})", customerCount), System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a failed parse or store lookup, ends here with the same
                // alert. Series added before the failure remain on the chart.
                showAlert("無業績");
                return;
            }
        }
        else//只會有一個comcode 一個圖
        {
            // Single-series branch. Totals and the plotted rows both come from rows whose comcode
            // equals COMNO, so a code of 99 uses only the rows tagged 99.
            int customerCount = 0;
            int total = 0;
            try//20150623 14:02
            {
                DataView dv = dvRPT2TIME;
                dv.RowFilter = " comcode='" + COMNO + "'";
                DataTable oTbl = dv.ToTable();

                #region 判斷客數與營業額是否為0,如果有數字才顯示圖表
                foreach (DataRow dr in oTbl.Rows)
                {
                    foreach (DataColumn dc in oTbl.Columns)
                    {
                        //判斷客數終計
                        if (dc.ColumnName == "trn_count")
                        {
                            customerCount = customerCount + int.Parse(dr[dc].ToString());
                        }
                        //判斷營業額
                        if (dc.ColumnName == "sale_amount")
                        {
                            total = total + System.Convert.ToInt32(System.Convert.ToDecimal(dr[dc].ToString()));
                        }
                    }
                }
                if (customerCount == 0 && total == 0)
                {
                    showAlert("無業績");                        
                    return;
                }
                #endregion


                #region //將資料填入CHART控制項
                {
                    DataView dv2 = dvRPT2TIME;
                    dv2.RowFilter = " comcode='" + COMNO + "'";
                    DataTable UC_data = dv2.ToTable();
                    // COMNO is reused as the series name. Code 99 gets the fixed label 所有門市匯總, and
                    // any other code is replaced by the store name from GetPOS_NM_STORE.
                    if (COMNO.Equals("99"))
                    {
                        COMNO = "所有門市匯總";
                    }
                    else
                    {
                        //找出所屬門市名稱
                        dblib.cPOS_NM_STORE wsCls_storedat = new dblib.cPOS_NM_STORE();
                        wsCls_storedat.MsgId = "";
                        wsCls_storedat.NO_STORE = COMNO;
                        wsCls_storedat.NM_STORE = "";
                        wsCls_storedat.KEY_TEXT = "";
                        wsCls_storedat = cls_comm.GetPOS_NM_STORE(wsCls_storedat);
                        COMNO = wsCls_storedat.NM_STORE;
                    }

                    // Same choice as the per-store branch: seven days or fewer draws bars, more
                    // draws scatter lines. The Y title carries this code's own total or count.
                    if (date_day <= 7)
                    {
                        if (KIND == "金額")
                        {
                            DrawChart(WebChartControl1, COMNO, ViewType.Bar, UC_data, "sys_date", "sale_amount");
                            SetAxisX(WebChartControl1, true, System.Drawing.StringAlignment.Center, " 日期", System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                            SetAxisY(WebChartControl1, true, System.Drawing.StringAlignment.Center, string.Format("金額({0})", total) , System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                        }
                        else
                        {
                            //2019/04/24 改 客數
                            DrawChart(WebChartControl1, COMNO, ViewType.Bar, UC_data, "sys_date", "trn_count");
                            SetAxisX(WebChartControl1, true, System.Drawing.StringAlignment.Center, "日期", System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                            SetAxisY(WebChartControl1, true, System.Drawing.StringAlignment.Center, string.Format("客數({0})", customerCount) , System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                        }
                    }
                    else
                    {
                        if (KIND == "金額")
                        {
                            DrawChart(WebChartControl1, COMNO, ViewType.ScatterLine, UC_data, "sys_date", "sale_amount");
                            SetAxisX(WebChartControl1, true, System.Drawing.StringAlignment.Center, " 日期", System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                            SetAxisY(WebChartControl1, true, System.Drawing.StringAlignment.Center, string.Format("金額({0})", total) , System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                        }
                        else
                        {
                            //2019/04/24 改 客數
                            DrawChart(WebChartControl1, COMNO, ViewType.ScatterLine, UC_data, "sys_date", "trn_count");
                            SetAxisX(WebChartControl1, true, System.Drawing.StringAlignment.Center, "日期", System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                            SetAxisY(WebChartControl1, true, System.Drawing.StringAlignment.Center, string.Format("客數({0})", customerCount) , System.Drawing.Color.Red, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold));
                        }
                    }
                }
                #endregion

            }
            catch (Exception)
            {
                // As in the per-store branch, any failure shows the no-sales alert and leaves
                // whatever was drawn so far.
                showAlert("無業績");
                return;
            }
            #endregion

        }
    }
    private int COSNT_FAILURE = 1; //標記結果 0:成功 1:失敗
    private int COSNT_SUCCEED = 0;
    public void ClearTimeRptDate()
    {
    }

    /// <summary>
    /// Restricts edsPOS_storedat to one NO_STORE. Any earlier NO_STORE parameter is removed before
    /// the new one is added, so after each call exactly one such parameter exists, however often
    /// the method runs across postbacks.
    /// </summary>
    private void SetStoreFilter(string storeNo)
    {
        edsPOS_storedat.Where = "it.NO_STORE = @NO_STORE";
        Parameter oldParameter = edsPOS_storedat.WhereParameters["NO_STORE"];
        if (oldParameter != null)
        {
            edsPOS_storedat.WhereParameters.Remove(oldParameter);
        }
        edsPOS_storedat.WhereParameters.Add("NO_STORE", storeNo);
    }

    /// <summary>
    /// On the first request it sets up the controls and draws the default chart. On postbacks it
    /// only reapplies the store filter for store-bound users and leaves drawing to the event
    /// handlers.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        mainlib.mainfunc cls_comm = new mainlib.mainfunc();
        // A non-empty store number marks a user tied to one store; an empty one sends the user
        // down the HQ path below.
        string userStoreNo = cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString());
        //檢核程式代號

        if (this.Page.IsPostBack != true)
        {
            // A result of 0 from the menu check sends the user back to MainPage.aspx, and nothing
            // else on the page is set up.
            if (cls_comm.CheckUserMenu(Session["LoginUserId"].ToString(), Request.QueryString["Sel"]) == 0)
            {
                Response.Redirect("MainPage.aspx?Sel=CHART_RPT5");
                return;
            }

            //2014/8/13
            bool isHQUser = false;
            // Store-bound users get the data source filtered to their own store, the cbCOMNO
            // picker hidden on the client, and Panel6 narrowed.
            if (userStoreNo.Length > 0)
            {
                SetStoreFilter(userStoreNo);
                //篩選只會有本店的門市
                ASPxComboBox FindCont_COMNO = this.FindControl<ASPxComboBox>("cbCOMNO");
                if (FindCont_COMNO != null)
                {
                    FindCont_COMNO.ClientVisible = false; //單一設限隱藏明細條件
                }
                Panel6.Width = 185;
            }
            else
            {
                // For HQ users, userStoreNo is replaced by the HQ lookup. That value later feeds
                // the single-store query for cbCOMNO only in the non-HQ case.
                userStoreNo = cls_comm.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
                isHQUser = true;
            }

            ASPxComboBox FindCont = this.FindControl<ASPxComboBox>("cbNO_STORE");
            if (FindCont != null)
            {
                // HQ users see cbNO_STORE on its first item but cannot change it, since it is made
                // read-only and disabled.
                FindCont.SelectedIndex = 0;
                if (isHQUser)
                {
                    FindCont.ReadOnly = true;
                    FindCont.ToolTip = "請從過濾條件來選取門市";
                    FindCont.Enabled = false;
                }
            }
            FindCont.DataBind();

            //門市客數統計門市選單 近期營業額統計圖
            ASPxComboBox FindCont_cbCOMNO = this.FindControl<ASPxComboBox>("cbCOMNO");
            if (FindCont_cbCOMNO != null)
            {
                // Parameters are cleared first so a NO_STORE parameter is never added twice.
                SqlDataSource4.SelectParameters.Clear();

                if (isHQUser)
                {
                    // For HQ users, the list holds every store as "NO_STORE; NM_STORE", followed
                    // by entries coded 99 and 98, ordered by IDX with 998 and 999 after the
                    // stores. The handlers later split these texts on ';' to recover the code.
                    SqlDataSource4.SelectCommand = "select ecr_floor from (select (NO_STORE+'; '+NM_STORE)'ecr_floor' ,m.IDX from dbo.POS_storedat m union all select '99; 全部門市' as ecr_floor ,(998)IDX union all select '98; 全部門市依門市' as ecr_floor ,(999)IDX)tt order by IDX";
                }
                else
                {
                    SqlDataSource4.SelectCommand = "select (NO_STORE+'; '+NM_STORE)'ecr_floor' from dbo.POS_storedat where NO_STORE=@NO_STORE";
                    SqlDataSource4.SelectParameters.Add("NO_STORE", userStoreNo);
                }

                DataView _dvori = (DataView)SqlDataSource4.Select(DataSourceSelectArguments.Empty);
                // Every column of every row becomes an item. Both queries return one column, so
                // each row yields one item.
                if (_dvori.Count > 0)
                {
                    DataTable _dt = _dvori.ToTable();
                    foreach (DataRow dr in _dt.Rows)
                    {
                        foreach (DataColumn dc in _dt.Columns)
                        {
                            FindCont_cbCOMNO.Items.Add(dr[dc].ToString());
                        }
                    }
                }                    
                // The first item becomes the default selection. For a store-bound user, that is
                // the user's own store.
                FindCont_cbCOMNO.SelectedIndex = 0;
            }            

            //營收報表日期
            deBEGDT.Date = System.DateTime.Now;
            deENDDT.Date = System.DateTime.Now;
            // Labels start on, so the crosshair starts off, matching PerformShowLabelsAction.
            cbShowLabels.Checked = true;
            SetChartTitle(WebChartControl1, true, "營業額統計表", true, 2, System.Drawing.StringAlignment.Center, ChartTitleDockStyle.Top, true, new System.Drawing.Font("宋体", 12, System.Drawing.FontStyle.Bold), System.Drawing.Color.Red, 10);

            ClearTimeRptDate();
            //select data event

            //2013/08/15
            SqlDataSource2.SelectParameters.Clear();
            // The dates go in as editor text, the same strings GetTimeRptDate later converts with
            // Convert.ToDateTime.
            SqlDataSource2.SelectParameters.Add("BEGDT", deBEGDT.Text);
            SqlDataSource2.SelectParameters.Add("ENDDT", deENDDT.Text);
            #region //轉換STORE NO的抬頭
            // Keeps the part before ';', so "A01; Name" becomes "A01". A store-bound user's own
            // number then overrides it.
            string STORE_NO =  cbNO_STORE.Text; //NO_STORE; (OP) 2處
            string[] value = STORE_NO.Split(';');
            STORE_NO = value[0].Trim();
            string assignedStoreNo = cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString());
            if (assignedStoreNo.Length > 0) STORE_NO = assignedStoreNo.Trim();
            // Users without an assigned store send "9999" as the query's STORE_NO. The local
            // STORE_NO, still taken from cbNO_STORE, is what GetTimeRptDate receives as COMNO.
            if (cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString()).Length == 0)//表示是負責人
            { SqlDataSource2.SelectParameters.Add("STORE_NO", "9999"); }
            else
            { SqlDataSource2.SelectParameters.Add("STORE_NO", STORE_NO); }
            #endregion
            // The cast relies on SqlDataSource returning a DataView, which it does in DataSet
            // mode.
            DataView dv = (DataView)SqlDataSource2.Select(DataSourceSelectArguments.Empty);
            GetTimeRptDate(deBEGDT.Text, deENDDT.Text, cbKIND.Text.ToString(), STORE_NO, dv);
        }
        else
        {            
            /*僅允許該門市可按下門市查詢參數*/
            if (userStoreNo.Length > 0) SetStoreFilter(userStoreNo); //單一設限時開啟明細條件
            else userStoreNo = cls_comm.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        }

    }
    #region //設定日期區間
    /// <summary>
    /// Rejects spans below 0 or above 365 days. In either case the end date is reset to the start
    /// date and an alert is shown. For example, an end five days before the start gives -5; a span
    /// of 366 days also fails.
    /// </summary>
    protected void btnQUERY_Click(object sender, EventArgs e)
    {
        mainlib.mainfunc cls_comm = new mainlib.mainfunc();
        DateTime date1 = Convert.ToDateTime(deBEGDT.Text);
        DateTime date2 = Convert.ToDateTime(deENDDT.Text);
        TimeSpan sp = new TimeSpan(date2.Ticks - date1.Ticks);
        int date_day = sp.Days;
        if (date_day < 0)
        {
            deENDDT.Date = deBEGDT.Date;
            showAlert("查詢區間 日期迄天 不可小於 日期起天");
            return;
        }
        else
        {
            if (date_day > 365)
            {
                deENDDT.Date = deBEGDT.Date;
                showAlert("查詢區間 不可超過365天");
                return;
            }
        }

        //2014/8/13
        string tmpNO_STORE = cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString());
        // Store-bound users get their store filter reapplied, as in Page_Load.
        if (tmpNO_STORE.Length > 0)
        {
            SetStoreFilter(tmpNO_STORE);
        }
        else
        {
            tmpNO_STORE = cls_comm.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        }

        SqlDataSource2.SelectParameters.Clear();
        SqlDataSource2.SelectParameters.Add("BEGDT", deBEGDT.Text);
        SqlDataSource2.SelectParameters.Add("ENDDT", deENDDT.Text);
        #region //2013/08/15 轉換STORE NO的抬頭
        // This handler reads the store from cbNO_STORE, while the kind, label and store-change
        // handlers read cbCOMNO.
        string STORE_NO =  cbNO_STORE.Text; //NO_STORE; (OP) 2處
        string[] value = STORE_NO.Split(';');
        STORE_NO = value[0].Trim();
        string assignedStoreNo = cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString());
        if (assignedStoreNo.Length > 0) STORE_NO = assignedStoreNo.Trim();
        if (cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString()).Length == 0)//表示是負責人
        { SqlDataSource2.SelectParameters.Add("STORE_NO", "9999"); } //2014/8/13
        else
        { SqlDataSource2.SelectParameters.Add("STORE_NO", STORE_NO); }
        DataView dv = (DataView)SqlDataSource2.Select(DataSourceSelectArguments.Empty);
        
        // cbCOMNO returns to its first item, but the chart is drawn for the code taken from
        // cbNO_STORE above.
        cbCOMNO.SelectedIndex = 0;
        
        GetTimeRptDate(deBEGDT.Text, deENDDT.Text, cbKIND.Text.ToString(), STORE_NO, dv);
        #endregion
    }
    protected void SqlDataSource2_Selecting(object sender, SqlDataSourceSelectingEventArgs e)
    {
        // Raises the command timeout to 600 seconds from SqlCommand's 30-second default, so long
        // date ranges can finish.
        e.Command.CommandTimeout = 600;
    }
    protected void SqlDataSource2_Selected(object sender, SqlDataSourceStatusEventArgs e)
    {
    }
    #endregion

    #region //2010/8/23 客數營業額
    /// <summary>
    /// Redraws with the newly chosen kind: "金額" plots sale_amount and any other text plots
    /// trn_count. It applies the same date checks and query building as the query button.
    /// </summary>
    protected void cbKIND_SelectedIndexChanged(object sender, EventArgs e)
    {
        mainlib.mainfunc cls_comm = new mainlib.mainfunc();
        #region //判斷是否超過天數
        DateTime date1 = Convert.ToDateTime(deBEGDT.Text);
        DateTime date2 = Convert.ToDateTime(deENDDT.Text);
        TimeSpan sp = new TimeSpan(date2.Ticks - date1.Ticks);
        int date_day = sp.Days;
        if (date_day < 0)
        {
            deENDDT.Date = deBEGDT.Date;
            showAlert("查詢區間 日期迄天 不可小於 日期起天");
            return;
        }
        else
        {
            if (date_day > 365)
            {
                deENDDT.Date = deBEGDT.Date;
                showAlert("查詢區間 不可超過365天");
                return;
            }
        }
        #endregion

        #region 與主機溝通
        SqlDataSource2.SelectParameters.Clear();
        SqlDataSource2.SelectParameters.Add("BEGDT", deBEGDT.Text);
        SqlDataSource2.SelectParameters.Add("ENDDT", deENDDT.Text);
        // The code comes from cbCOMNO, so HQ users can pass 98 or 99 to GetTimeRptDate. Those
        // select the per-store or single-series branch, while the query itself still receives
        // "9999".
        string Store_No = cbCOMNO.Text;
        //2013/08/15 轉換STORE NO的抬頭
        string[] value1 = Store_No.Split(';');
        Store_No = value1[0].Trim();
        string assignedStoreNo = cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString());
        if (assignedStoreNo.Length > 0) Store_No = assignedStoreNo.Trim();

        if (cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString()).Length == 0)//表示是負責人
        { SqlDataSource2.SelectParameters.Add("STORE_NO", "9999"); }
        else
        { SqlDataSource2.SelectParameters.Add("STORE_NO", Store_No); }

        DataView dv = (DataView)SqlDataSource2.Select(DataSourceSelectArguments.Empty);

        GetTimeRptDate(deBEGDT.Text, deENDDT.Text, cbKIND.Text.ToString(), Store_No, dv);
        #endregion
    }
    #endregion

    #region //2010/8/23 是否顯示資料的值
    /// <summary>
    /// The whole chart is queried and rebuilt rather than labels toggled in place. DrawChart
    /// applies the new checkbox state to each series as it is added.
    /// </summary>
    protected void cbShowLabels_CheckedChanged(object sender, EventArgs e)
    {
        mainlib.mainfunc cls_comm = new mainlib.mainfunc();
        #region //判斷是否超過天數
        DateTime date1 = Convert.ToDateTime(deBEGDT.Text);
        DateTime date2 = Convert.ToDateTime(deENDDT.Text);
        TimeSpan sp = new TimeSpan(date2.Ticks - date1.Ticks);
        int date_day = sp.Days;
        if (date_day < 0)
        {
            deENDDT.Date = deBEGDT.Date;
            showAlert("查詢區間 日期迄天 不可小於 日期起天");
            return;
        }
        else
        {
            if (date_day > 365)
            {
                deENDDT.Date = deBEGDT.Date;
                showAlert("查詢區間 不可超過365天");
                return;
            }
        }
        #endregion

        #region 與主機溝通
        SqlDataSource2.SelectParameters.Clear();
        SqlDataSource2.SelectParameters.Add("BEGDT", deBEGDT.Text);
        SqlDataSource2.SelectParameters.Add("ENDDT", deENDDT.Text);
        string Store_No = cbCOMNO.Text;
        //2013/08/15 轉換STORE NO的抬頭
        string[] value1 = Store_No.Split(';');
        Store_No = value1[0].Trim();
        string assignedStoreNo = cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString());
        if (assignedStoreNo.Length > 0) Store_No = assignedStoreNo.Trim();
        if (cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString()).Length == 0)//表示是負責人
        { SqlDataSource2.SelectParameters.Add("STORE_NO", "9999"); }
        else
        { SqlDataSource2.SelectParameters.Add("STORE_NO", Store_No); }                

        DataView dv = (DataView)SqlDataSource2.Select(DataSourceSelectArguments.Empty);
        GetTimeRptDate(deBEGDT.Text, deENDDT.Text, cbKIND.Text.ToString(), Store_No, dv);
        #endregion
    }
    #endregion

    #region //2010/8/23 依不同門市分別計算
    /// <summary>
    /// Redraws for the newly selected cbCOMNO entry, using the same date checks, parameter building
    /// and drawing as the kind and label handlers.
    /// </summary>
    protected void cbCOMNO_SelectedIndexChanged(object sender, EventArgs e)
    {
        mainlib.mainfunc cls_comm = new mainlib.mainfunc();
        #region //判斷是否超過天數
        DateTime date1 = Convert.ToDateTime(deBEGDT.Text);
        DateTime date2 = Convert.ToDateTime(deENDDT.Text);
        TimeSpan sp = new TimeSpan(date2.Ticks - date1.Ticks);
        int date_day = sp.Days;
        if (date_day < 0)
        {
            deENDDT.Date = deBEGDT.Date;
            showAlert("查詢區間 日期迄天 不可小於 日期起天");
            return;
        }
        else
        {
            if (date_day > 365)
            {
                deENDDT.Date = deBEGDT.Date;
                showAlert("查詢區間 不可超過365天");
                return;
            }
        }
        #endregion

        #region 與主機溝通
        SqlDataSource2.SelectParameters.Clear();
        SqlDataSource2.SelectParameters.Add("BEGDT", deBEGDT.Text);
        SqlDataSource2.SelectParameters.Add("ENDDT", deENDDT.Text);
        string Store_No = cbCOMNO.Text;

        //2013/08/15 轉換STORE NO的抬頭
        string[] value1 = Store_No.Split(';');
        Store_No = value1[0].Trim();
        string assignedStoreNo = cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString());
        if (assignedStoreNo.Length > 0) Store_No = assignedStoreNo.Trim();
        // As in the other handlers, a user without an assigned store sends "9999" to the query
        // while GetTimeRptDate gets the cbCOMNO code.
        if (cls_comm.GetUserNO_STORE(Session["LoginUserId"].ToString()).Length == 0)//表示是負責人
        { SqlDataSource2.SelectParameters.Add("STORE_NO", "9999"); }
        else
        { SqlDataSource2.SelectParameters.Add("STORE_NO", Store_No); }

        DataView dv = (DataView)SqlDataSource2.Select(DataSourceSelectArguments.Empty);
        GetTimeRptDate(deBEGDT.Text, deENDDT.Text, cbKIND.Text.ToString(), Store_No, dv);
        #endregion

    }
    #endregion
}
