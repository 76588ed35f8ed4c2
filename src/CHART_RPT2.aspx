<%@ Page Language="C#" AutoEventWireup="true" CodeFile="CHART_RPT2.aspx.cs" Inherits="CHART_RPT2" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dx" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.XtraCharts.Web" TagPrefix="dxchartsui" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>營業額統計表</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Panel ID="Panel6" runat="server">
            日期 <dx:ASPxDateEdit ID="deBEGDT" runat="server" /> ~ <dx:ASPxDateEdit ID="deENDDT" runat="server" />
            門市 <dx:ASPxComboBox ID="cbNO_STORE" runat="server" DataSourceID="edsPOS_storedat" DataTextField="NO_STORE" />
            <dx:ASPxComboBox ID="cbCOMNO" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cbCOMNO_SelectedIndexChanged" />
            <dx:ASPxComboBox ID="cbKIND" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cbKIND_SelectedIndexChanged">
                <asp:ListItem>金額</asp:ListItem>
                <asp:ListItem>客數</asp:ListItem>
            </dx:ASPxComboBox>
            <asp:CheckBox ID="cbShowLabels" runat="server" Text="顯示數值" AutoPostBack="true" OnCheckedChanged="cbShowLabels_CheckedChanged" />
            <asp:Button ID="btnQUERY" runat="server" Text="查詢" OnClick="btnQUERY_Click" />
        </asp:Panel>
        <dxchartsui:WebChartControl ID="WebChartControl1" runat="server" />
        <asp:EntityDataSource ID="edsPOS_storedat" runat="server" EnableViewState="false" EntitySetName="POS_storedat"
            ConnectionString="<%$ ConnectionStrings:POSConnectionString %>" ProviderName="<%$ ConnectionStrings:POSConnectionString.ProviderName %>" />
        <asp:SqlDataSource ID="SqlDataSource2" runat="server" EnableViewState="false" OnSelecting="SqlDataSource2_Selecting" OnSelected="SqlDataSource2_Selected"
            ConnectionString="<%$ ConnectionStrings:POSConnectionString %>" ProviderName="<%$ ConnectionStrings:POSConnectionString.ProviderName %>"
            SelectCommand="select comcode, sys_date, trn_count, sale_amount from dbo.POS_saledat
                where sys_date between @BEGDT and @ENDDT and (@STORE_NO = '9999' or comcode = @STORE_NO)
                union all
                select '99', sys_date, sum(trn_count), sum(sale_amount) from dbo.POS_saledat
                where sys_date between @BEGDT and @ENDDT and (@STORE_NO = '9999' or comcode = @STORE_NO)
                group by sys_date
                order by comcode, sys_date" />
        <asp:SqlDataSource ID="SqlDataSource4" runat="server" EnableViewState="false"
            ConnectionString="<%$ ConnectionStrings:POSConnectionString %>" ProviderName="<%$ ConnectionStrings:POSConnectionString.ProviderName %>" />
    </form>
</body>
</html>
