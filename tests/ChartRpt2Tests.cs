/*
 * Drives the CHART_RPT2 page over HTTP as three seeded users and checks the rendered HTML: on a
 * first GET, the store lists, date fields and chart tables, and after that, what each kind of
 * postback does. Get and Post share the fixture's client, so its cookie keeps one session. Post
 * rebuilds the form from an earlier response, so each postback starts from the state that response
 * carried, view state included.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

public class ChartRpt2Tests : IClassFixture<SiteFixture>
{
    /// <summary>
    /// Each request appends the user id to this, so every GET and POST names its user itself.
    /// </summary>
    private const string Page = "CHART_RPT2.aspx?Sel=CHART_RPT2&LoginUserId=";
    private readonly HttpClient client;

    public ChartRpt2Tests(SiteFixture fixture)
    {
        client = fixture.Client;
    }

    /// <summary>
    /// Fails the test unless the page answers 200. Because the client does not follow redirects, a
    /// redirect makes the test fail here.
    /// </summary>
    private string Get(string user)
    {
        HttpResponseMessage response = client.GetAsync(Page + user).Result;
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return response.Content.ReadAsStringAsync().Result;
    }

    // Posts the form as a browser does, with the given fields changed (null: not posted).
    private string Post(string user, string html, string target, params string[] changes)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        // Inputs are posted with their value, or with "on" when they have none, as a checked
        // checkbox without a value is. Submit buttons and unchecked checkboxes are left out, as a
        // browser leaves them out. The regexes expect name and value in double quotes.
        foreach (Match input in Regex.Matches(html, "<input ([^>]*)>"))
        {
            string attributes = input.Groups[1].Value;
            Match name = Regex.Match(attributes, "name=\"([^\"]*)\"");
            if (name.Success && !attributes.Contains("type=\"submit\"") && (!attributes.Contains("type=\"checkbox\"") || attributes.Contains("checked")))
            {
                Match value = Regex.Match(attributes, "value=\"([^\"]*)\"");
                form[name.Groups[1].Value] = value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : "on";
            }
        }
        // For each select, the first option marked selected is taken as the posted value. A
        // disabled select is not posted, so the head-office user's disabled cbNO_STORE never
        // reaches the server.
        foreach (Match select in Regex.Matches(html, "<select([^>]*) name=\"(\\w+)\"[^>]*>.*?<option selected=\"selected\" value=\"([^\"]*)\"", RegexOptions.Singleline))
        {
            if (!select.Groups[1].Value.Contains("disabled"))
            {
                form[select.Groups[2].Value] = WebUtility.HtmlDecode(select.Groups[3].Value);
            }
        }
        // __EVENTTARGET names the control whose auto-postback fired, such as cbKIND. An empty
        // target with btnQUERY among the changes stands for a click on that button, because
        // ASP.NET raises a button's click when the button's name is in the form.
        form["__EVENTTARGET"] = target;
        // changes holds name-value pairs, so its length must be even. Each pair first removes the
        // field and then sets it, unless the value is null. For example, "cbShowLabels", null
        // unchecks the box by leaving it out of the form.
        for (int i = 0; i < changes.Length; i += 2)
        {
            form.Remove(changes[i]);
            if (changes[i + 1] != null)
            {
                form[changes[i]] = changes[i + 1];
            }
        }
        HttpResponseMessage response = client.PostAsync(Page + user, new FormUrlEncodedContent(form)).Result;
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Builds one row of a series table for the day daysAgo days before today. A null value leaves
    /// out the value cell, as the chart does when labels are hidden.
    /// </summary>
    private static string Point(int daysAgo, string value)
    {
        return "<tr><td>" + SiteFixture.Day(daysAgo) + "</td>" + (value == null ? "" : "<td>" + value + "</td>") + "</tr>";
    }

    /// <summary>
    /// Counts the non-overlapping literal occurrences of text.
    /// </summary>
    private static int CountOf(string html, string text)
    {
        return Regex.Matches(html, Regex.Escape(text)).Count;
    }

    [Fact]
    public void HeadOfficeUserOpensTheFirstStoresAmountOfToday()
    {
        // hq has an empty store number, so the page offers every store plus the two all-store
        // choices, selects the first store and disables the plain store list. The chart shows
        // store 001's sales for today, seeded as 1000, and the Y axis title carries the same
        // total.
        string html = Get("hq");

        Assert.Matches("<select name=\"cbCOMNO\"[^>]*>\\s*<option selected=\"selected\" value=\"001; 門市A\">.*\\s*<option value=\"002; 門市B\">.*\\s*<option value=\"99; 全部門市\">.*\\s*<option value=\"98; 全部門市依門市\">", html);
        Assert.Matches("<select disabled=\"disabled\" name=\"cbNO_STORE\"[^>]*>\\s*<option selected=\"selected\" value=\"001\">.*\\s*<option value=\"002\">", html);
        Assert.Contains("<input type=\"text\" value=\"" + SiteFixture.Day(0) + "\" name=\"deBEGDT\"", html);
        Assert.Contains("<input type=\"text\" value=\"" + SiteFixture.Day(0) + "\" name=\"deENDDT\"", html);
        Assert.Contains("name=\"cbShowLabels\" checked=\"checked\"", html);
        Assert.Contains("<h3>營業額統計表</h3><p> 日期</p><p>金額(1000)</p><table><caption>門市A Bar</caption>" + Point(0, "1000") + "</table>", html);
    }

    [Fact]
    public void StoreUserSeesOnlyTheirStore()
    {
        // s2 belongs to store 002, so its store list holds only that store and the store choice is
        // rendered hidden. Today's sales for store 002 are 2000.
        string html = Get("s2");

        Assert.Matches("<select name=\"cbNO_STORE\" id=\"cbNO_STORE\">\\s*<option selected=\"selected\" value=\"002\">002</option>\\s*</select>", html);
        Assert.Matches("<select name=\"cbCOMNO\"[^>]*style=\"display:none;\">\\s*<option selected=\"selected\" value=\"002; 門市B\">[^<]*</option>\\s*</select>", html);
        Assert.Contains("<table><caption>門市B Bar</caption>" + Point(0, "2000") + "</table>", html);
    }

    [Fact]
    public void UserWithoutTheRightIsSentToTheMainPage()
    {
        // nob holds only the CHART_RPT5 menu, so the page answers with a redirect. The client does
        // not follow it, which lets the test check the 302 and its Location.
        HttpResponseMessage response = client.GetAsync(Page + "nob").Result;

        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.EndsWith("MainPage.aspx?Sel=CHART_RPT5", response.Headers.Location.ToString());
    }

    [Theory]
    [InlineData(7, "Bar")]
    [InlineData(8, "ScatterLine")]
    public void QueryDrawsEachDayOfTheRange(int daysAgo, string viewType)
    {
        // Posting btnQUERY with an earlier begin date queries through today. For daysAgo 7, store
        // 001 sells 1000+d on day d, so eight rows are drawn and the total is 8000+28 = 8028. An
        // eight-day range is drawn as Bar and a nine-day range as ScatterLine.
        string html = Post("hq", Get("hq"), "", "btnQUERY", "查詢", "deBEGDT", SiteFixture.Day(daysAgo));

        int total = 0;
        string points = "";
        // Rows run from the oldest day to today, and total adds up the same values the rows show.
        for (int d = daysAgo; d >= 0; d--)
        {
            total += 1000 + d;
            points += Point(d, (1000 + d).ToString());
        }
        Assert.Contains("<p>金額(" + total + ")</p><table><caption>門市A " + viewType + "</caption>" + points + "</table>", html);
    }

    [Theory]
    [InlineData(0, 1, "查詢區間 日期迄天 不可小於 日期起天")]
    [InlineData(366, 0, "查詢區間 不可超過365天")]
    public void QueryRejectsABadRangeAndSetsTheEndBackToTheBegin(int beginDaysAgo, int endDaysAgo, string alert)
    {
        // Two rejected ranges: an end one day before a begin of today, and a begin 366 days back
        // with an end of today. In both cases the page alerts and copies the begin date into the
        // end field.
        string html = Post("hq", Get("hq"), "", "btnQUERY", "查詢", "deBEGDT", SiteFixture.Day(beginDaysAgo), "deENDDT", SiteFixture.Day(endDaysAgo));

        Assert.Contains("alert('" + alert + "');", html);
        Assert.Contains("value=\"" + SiteFixture.Day(beginDaysAgo) + "\" name=\"deENDDT\"", html);
    }

    [Fact]
    public void KindCustomersDrawsTheCustomerCount()
    {
        // Changing cbKIND to 客數 posts back through the kind list itself. Store 001's customer
        // count is seeded as 10+d, so today's count is 10.
        string html = Post("hq", Get("hq"), "cbKIND", "cbKIND", "客數");

        Assert.Contains("<p>客數(10)</p><table><caption>門市A Bar</caption>" + Point(0, "10") + "</table>", html);
    }

    [Fact]
    public void ShowLabelsDecidesWhetherThePointsShowTheirValues()
    {
        // Leaving the checkbox out unchecks it and drops the value cells. The second post is built
        // from the first post's response, so posting "on" turns the values back on from that
        // state.
        string html = Post("hq", Get("hq"), "cbShowLabels", "cbShowLabels", null);
        Assert.Contains("<caption>門市A Bar</caption>" + Point(0, null) + "</table>", html);

        html = Post("hq", html, "cbShowLabels", "cbShowLabels", "on");
        Assert.Contains("<caption>門市A Bar</caption>" + Point(0, "1000") + "</table>", html);
    }

    [Theory]
    [InlineData("002; 門市B", "<p>金額(4001)</p><table><caption>門市B Bar</caption><tr><td>{0}</td><td>2001</td></tr><tr><td>{1}</td><td>2000</td></tr></table>")]
    [InlineData("99; 全部門市", "<p>金額(6002)</p><table><caption>所有門市匯總 Bar</caption><tr><td>{0}</td><td>3002</td></tr><tr><td>{1}</td><td>3000</td></tr></table>")]
    [InlineData("98; 全部門市依門市", "<p>金額(6002)</p><table><caption>門市A Bar</caption><tr><td>{0}</td><td>1001</td></tr><tr><td>{1}</td><td>1000</td></tr></table>"
        + "<table><caption>門市B Bar</caption><tr><td>{0}</td><td>2001</td></tr><tr><td>{1}</td><td>2000</td></tr></table></span>")]
    public void StoreChoiceDrawsOneStoreTheirSumOrEachStore(string comno, string chart)
    {
        // Each store choice is posted with a two-day range. Store 002 gives 2001 and 2000, for a
        // total of 4001. Choice 99 sums both stores per day into one series: 1001+2001 = 3002 and
        // 1000+2000 = 3000, for a total of 6002. Choice 98 draws one table per store, with the
        // same total.
        string html = Post("hq", Get("hq"), "cbCOMNO", "cbCOMNO", comno, "deBEGDT", SiteFixture.Day(1));

        Assert.Contains(string.Format(chart, SiteFixture.Day(1), SiteFixture.Day(0)), html);
        // Only the per-store choice 98 yields two tables.
        Assert.Equal(comno.StartsWith("98") ? 2 : 1, CountOf(html, "<caption>"));
    }

    [Fact]
    public void RangeWithoutSalesAlertsAndDrawsNothing()
    {
        // The seed covers only the last ten days, so a range from 30 to 20 days back finds no
        // sales. The page alerts and renders no series table.
        string html = Post("hq", Get("hq"), "", "btnQUERY", "查詢", "deBEGDT", SiteFixture.Day(30), "deENDDT", SiteFixture.Day(20));

        Assert.Contains("alert('無業績');", html);
        Assert.DoesNotContain("<caption>", html);
    }
}
