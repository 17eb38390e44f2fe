/*
 * Tests the TorsaNex service over HTTP: home-page statistics and downloads, competing goods,
 * contacts, industries, products, projects, non-visit records and vehicles. Each test seeds MySQL
 * rows with Db and compares the answers with the stored rows. Names carry a Tag, and each test
 * signs in fresh people through SignIn, so most rows a test reads are its own. What is shared are
 * the fixed-id types written by EnId and the rows found by name through En and NamedRole. Team,
 * Project and Staff build the larger fixtures. Files go up through Form or PostFile and come back
 * as archives read by Zip, and stored rows are flattened with CONCAT_WS into one string per check.
 */
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static Ralrolix.Tests.Results;

namespace Ralrolix.Tests
{
    /// <summary>
    /// TorsaNex service (001) apart from customers: home statistics and downloads, competing goods, contacts,
    /// industries, products, projects, non-visit records and vehicles, each over HTTP against ralrolix_test.
    /// </summary>
    public class TorsaNexTests
    {
        /// <summary>
        /// Eight hex digits of a new Guid. Appended to names, e.g. "渠道甲" + Tag(), it lets a test's
        /// filters (EndsWith, LIKE, search values) match only its own rows.
        /// </summary>
        private static string Tag() => Guid.NewGuid().ToString("N").Substring(0, 8);

        private static async Task<(HttpClient C, (string PsnNum, decimal Id) Me)> SignIn(string name = null)
        {
            // Creates a person, named when a name is given, signs it in to TorsaNex, and returns
            // the client together with the person's PsnNum and Id.
            var me = People.Create(name);
            return (await Hosts.TorsaNex.SignIn(me.PsnNum), me);
        }

        /// <summary>The first BA_SysEnType of that name (and description, and parent), made when missing; the code looks them up by name.</summary>
        private static decimal En(string name, string describe = null, decimal? parent = null)
        {
            // A null describe or parent drops that condition. For example, En("部门类别") finds a row
            // of that name under any parent and any description.
            const string where = "Name = @name AND (@describe IS NULL OR `Describe` = @describe) AND (@parent IS NULL OR IdParent = @parent)";
            var args = new { name, describe, parent };
            // The code takes 0 as not found. Only then is a row inserted, with describe and parent
            // as given, null when omitted, and its new id is returned.
            decimal id = Db.Scalar<decimal>("SELECT MIN(Id) FROM BA_SysEnType WHERE " + where, args);
            return id != 0 ? id : Db.Insert("INSERT INTO BA_SysEnType (Name, `Describe`, IdParent) VALUES (@name, @describe, @parent)", args);
        }

        /// <summary>A BA_SysEnType with a fixed Id, as the code compares plan and customer types with constants.</summary>
        private static void EnId(int id, string name) => Db.Execute("INSERT IGNORE INTO BA_SysEnType (Id, Name) VALUES (@id, @name)", new { id, name });

        private static decimal Role(string psnNum, string name, string group = "销售业务", string buName = "BU")
        {
            // Always a new role, granted to the person at once. Callers pass buName null for the
            // 销售地图用 roles, which the statistics match by name.
            decimal id = Db.Insert("INSERT INTO AC_SysRoles (Name, RoleGroup, BuName) VALUES (@name, @group, @buName)", new { name, group, buName });
            People.Grant(psnNum, id);
            return id;
        }

        private static decimal NamedRole(string name)
        {
            // Reuses the lowest role of that name across all tests, as for Cleco and Weller. When
            // none exists it inserts one whose BuName equals its name, in the 销售业务 group.
            decimal id = Db.Scalar<decimal>("SELECT MIN(Id) FROM AC_SysRoles WHERE Name = @name", new { name });
            return id != 0 ? id : Db.Insert("INSERT INTO AC_SysRoles (Name, RoleGroup, BuName) VALUES (@name, '销售业务', @name)", new { name });
        }

        /// <summary>Data permission on a form: the person sees rows whose column equals the person's own id.</summary>
        private static void OwnRowsPermission(string psnNum, int formId, string column)
        {
            // Builds a chain of rows: a setting for the form, the person as its member by PsnNum,
            // a range of that setting, the form column, and a content row tying the column to the
            // range. Each insert uses an id returned by an earlier one.
            long set = Db.Insert("INSERT INTO DataPerm_Setting (FormId) VALUES (@formId)", new { formId });
            Db.Execute("INSERT INTO Ref_DataPerm_Member (DataPermId, MemberCode, MemberIdType) VALUES (@set, @psnNum, 2)", new { set, psnNum });
            long range = Db.Insert("INSERT INTO Ref_DataPerm_Range (DataPermId, RangeType) VALUES (@set, 4)", new { set });
            long col = Db.Insert("INSERT INTO DataPerm_FormColInfo (FormCol, FormId) VALUES (@column, @formId)", new { column, formId });
            Db.Execute("INSERT INTO Ref_RefRange_Content (ColMatchId, ColOpeId, Connectid, FormColId, `order`, RefDataPermRangeId) VALUES (2, 0, 0, @col, 1, @range)", new { col, range });
        }

        /// <summary>
        /// Status and ApprovalStatus are always 1. The other values are typed object, so callers
        /// can pass ints, decimals, strings or nothing, and omitted ones stay null.
        /// </summary>
        private static decimal Customer(string name, object typeId = null, object sales = null, object bu = null, string level = null) =>
            Db.Insert("INSERT INTO CUS_Customer (CompanyName, CustomerTypeId, SalesRepresentativer, BusinessDivision, Level, Status, ApprovalStatus) VALUES (@name, @typeId, @sales, @bu, @level, 1, 1)",
                new { name, typeId, sales, bu, level });

        private static byte[] Sheet(params string[][] rows)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet("Sheet1");
            // Unlike the RF helper, the header is just the first of the rows passed in, and row r
            // goes to sheet row r + 1 because ClosedXML counts from 1.
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet.Cell(r + 1, c + 1).Value = rows[r][c];
            var stream = new MemoryStream();
            workbook.SaveAs(stream);
            // MemoryStream.ToArray returns the whole buffer whatever position SaveAs left.
            return stream.ToArray();
        }

        private static async Task<JToken> Form(HttpClient client, string url, IDictionary<string, string> fields, params (string Field, string Name, byte[] Content)[] files)
        {
            // The multipart body holds each field as a string part under its key, then each file
            // under its field name with the given file name.
            var form = new MultipartFormDataContent();
            foreach (var pair in fields)
                form.Add(new StringContent(pair.Value), pair.Key);
            foreach (var file in files)
                form.Add(new ByteArrayContent(file.Content), file.Field, file.Name);
            var response = await client.PostAsync(url, form);
            // The answer is parsed without checking the status, so callers can read success and
            // msg of refused requests.
            return Hosts.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>The contents of the archive's entries.</summary>
        private static async Task<string[]> Zip(HttpResponseMessage response)
        {
            // Asserts 200 before opening, so an error answer fails here with its status and not
            // later inside ZipArchive.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            using var zip = new ZipArchive(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
            // Each entry is read fully as text, in archive order; tests that do not rely on that
            // order sort the result.
            return zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()).ToArray();
        }

        /// <summary>A person leading a team (SalesManagerSet) of two members.</summary>
        private static async Task<(HttpClient C, (string PsnNum, decimal Id) Me, (string PsnNum, decimal Id) M1, (string PsnNum, decimal Id) M2)> Team(string tag)
        {
            // Only the leader signs in; the members are just created, and sign in later when a
            // test needs one of them.
            var (client, me) = await SignIn("经理" + tag);
            var m1 = People.Create("组员一" + tag);
            var m2 = People.Create("组员二" + tag);
            // An enabled SalesManagerSet led by the leader, with both members linked through
            // Ref_SalesManger_Person. The team rows of the statistics below add the members'
            // visits, plans and orders to the leader's.
            long set = Db.Insert("INSERT INTO SalesManagerSet (SalesAdviser, Enable) VALUES (@Id, 1)", new { me.Id });
            foreach (var m in new[] { m1, m2 })
                Db.Execute("INSERT INTO Ref_SalesManger_Person (PersonId, SalesManagerId) VALUES (@Id, @set)", new { m.Id, set });
            return (client, me, m1, m2);
        }

        /// <summary>
        /// The table name is interpolated because plans and return-visit plans share these columns.
        /// Date is always today, OrderForecast '5' and VisitingStage '初访'. created sets CreateTime,
        /// and in J1 a plan created today is left out of today's list while those created yesterday
        /// are shown.
        /// </summary>
        private static void Plan(string table, decimal creater, decimal customer, int type, string time, DateTime created) =>
            Db.Execute($"INSERT INTO {table} (CreateTime, Date, IdCreater, IdCustomer, IdPlanType, OrderForecast, Time, VisitingStage) VALUES (@created, @date, @creater, @customer, @type, '5', @time, '初访')",
                new { created, date = DateTime.Now.ToString("yyyy-MM-dd"), creater, customer, type, time });

        private static long Visit(decimal creater, int type, decimal customer, decimal amount, string result, int minutes)
        {
            // Set one minute back, so the visit already lies in the past when the statistics are
            // requested.
            var at = DateTime.Now.AddMinutes(-1);
            // VisitState is fixed at 4 and the project and stage at 0. CreateTime, VisitTime and
            // InTime share one moment, and OutTime is that moment plus minutes.
            return Db.Insert("INSERT INTO DV_DayVisitRecord (CreateTime, IdCreater, IdVisitType, VisitCustomerId, OrderAmount, VisitResult, VisitState, VisitTime, InTime, OutTime, IdProject, IdVisitStage) VALUES (@at, @creater, @type, @customer, @amount, @result, 4, @at, @at, @out, 0, 0)",
                new { at, creater, type, customer, amount, result, @out = at.AddMinutes(minutes) });
        }

        [Fact]
        public async Task J1_TodaysVisitPlans()
        {
            string tag = Tag();
            var (client, me, m1, _) = await Team(tag);
            // Types 31 and 56 need those exact ids. EnId leaves any existing row with those ids
            // untouched, so the expected type names below are read back from the table rather than
            // written out.
            EnId(31, "渠道"); EnId(56, "终端");
            decimal level = En("A类" + tag);
            // c1 carries a level id as text, so its level shows the level's name. c2 has none and
            // shows an empty level.
            decimal c1 = Customer("渠道甲" + tag, 31, level: level.ToString()), c2 = Customer("终端乙" + tag, 56), c3 = Customer("渠道丙" + tag, 31);
            var yesterday = DateTime.Now.AddDays(-1);
            // The leader's plans created yesterday, at 00:01 and 00:02, are listed in that order.
            // The leader's plan for c3 is created now, and m1's plan belongs to someone else;
            // neither appears in the leader's list.
            Plan("WP_VisitPlanRecord", me.Id, c1, 101, "00:01", yesterday);
            Plan("WP_ReturnVisitPlanRecord", me.Id, c2, 212, "00:02", yesterday);
            Plan("WP_VisitPlanRecord", me.Id, c3, 101, "00:03", DateTime.Now);
            Plan("WP_VisitPlanRecord", m1.Id, c3, 101, "00:04", yesterday);

            var mine = Data(await client.PostJson("/api/AppHome/GetCurrentVisitPlan", new { code = "" }));
            Assert.Equal(new[] { "渠道甲" + tag, "终端乙" + tag }, mine.Select(x => (string)x["customer"]));
            Assert.Equal(new[] { "A类" + tag, "" }, mine.Select(x => (string)x["customerlevel"]));
            Assert.Equal(new[] { 31, 56 }.Select(t => Db.Scalar<string>("SELECT Name FROM BA_SysEnType WHERE Id = @t", new { t })), mine.Select(x => (string)x["type"]));
            // OrderForecast '5' is shown as 5万元.
            Assert.Equal("5万元", (string)mine[0]["targetMoney"]);
            Assert.Equal("00:02", (string)mine[1]["time"]);
            // code names a team member, whose plans the leader may read; m1's only plan is for c3.
            var his = Data(await client.PostJson("/api/AppHome/GetCurrentVisitPlan", new { code = m1.PsnNum }));
            Assert.Equal("渠道丙" + tag, (string)his.Single()["customer"]);
            // a team member may not read the leader's plans
            var member = await Hosts.TorsaNex.SignIn(m1.PsnNum);
            // The reverse is refused: success is false when a member asks with the leader's code.
            Assert.False((bool)(await member.PostJson("/api/AppHome/GetCurrentVisitPlan", new { code = me.PsnNum }))["success"]);
        }

        [Fact]
        public async Task J2_VisitStatisticsPersonalAndTeam()
        {
            string tag = Tag();
            var (client, me, m1, m2) = await Team(tag);
            decimal c31 = Customer("渠道" + tag, 31), c56 = Customer("终端" + tag, 56);
            var yesterday = DateTime.Now.AddDays(-1);
            // A channel plan for the leader and a terminal return-visit plan for m1, both created
            // yesterday.
            Plan("WP_VisitPlanRecord", me.Id, c31, 101, "00:00", yesterday);
            Plan("WP_ReturnVisitPlanRecord", m1.Id, c56, 212, "00:00", yesterday);
            // Visits: the leader's type 88 to c56 for 100 and type 87 to c31 for 50, m1's type 88
            // for 30, and m2's type 87 for 20. Type 88 counts as visitZD and 87 as visitQD; the
            // year check below shows this when v1 drops out.
            long v1 = Visit(me.Id, 88, c56, 100, "M3-100", 20);
            long v2 = Visit(me.Id, 87, c31, 50, "M4", 10);
            Visit(m1.Id, 88, c56, 30, "M5", 60);
            Visit(m2.Id, 87, c31, 20, "M3", 5);
            // an approved visit counts as reviewed, no longer as unapproved
            Db.Execute("INSERT INTO DV_DailyVisitApproval (DayVistId, ApprovalStatues) VALUES (@v2, 1)", new { v2 });
            // Audited orders of 1000 for the leader and 500 for m1; their sums are the
            // approvalMoney figures.
            Db.Execute("INSERT INTO SU_OrderUpload (approvalprocessstate, auditstate, ordermoney, refsalesmangerpersonid, time) VALUES (2, 1, 1000, @Id, NOW())", new { me.Id });
            Db.Execute("INSERT INTO SU_OrderUpload (approvalprocessstate, auditstate, ordermoney, refsalesmangerpersonid, time) VALUES (1, 1, 500, @Id, NOW())", new { m1.Id });

            var rows = Data(await client.PostJson("/api/AppHome/GetVisitInfo", new { Day = true }));
            // The answer lists the personal row first and the team row second.
            var (personal, team) = (rows[0], rows[1]);
            Assert.False((bool)personal["isTeam"]);
            Assert.Equal(new[] { 1, 1, 0, 1, 1, 0, 1 }, new[] { "plan", "channelplan", "terminalplan", "visitZD", "visitQD", "visitUnapproved", "visitReviewed" }.Select(k => (int)personal[k]));
            Assert.Equal(new[] { 2, 1, 1, 2, 2, 2, 1 }, new[] { "plan", "channelplan", "terminalplan", "visitZD", "visitQD", "visitUnapproved", "visitReviewed" }.Select(k => (int)team[k]));
            // money adds the visits' order amounts: 100 + 50 = 150 for the leader, and 150 + 30 +
            // 20 = 200 for the team. approvalMoney is 1000 alone for the leader, and 1000 + 500 =
            // 1500 for the team.
            Assert.Equal(new[] { 150m, 1000m }, new[] { (decimal)personal["money"], (decimal)personal["approvalMoney"] });
            Assert.Equal(new[] { 200m, 1500m }, new[] { (decimal)team["money"], (decimal)team["approvalMoney"] });
            // a visit of an earlier year leaves this year's figures as they are
            Db.Execute("UPDATE DV_DayVisitRecord SET VisitTime = '2000-01-01' WHERE Id = @v1", new { v1 });
            // v1 now dates from 2000, so the leader's yearly visitZD falls to 0, while the team
            // keeps m1's type-88 visit and shows 1.
            var year = Data(await client.PostJson("/api/AppHome/GetVisitInfo", new { Year = true, code = me.PsnNum }));
            Assert.Equal(new[] { 0, 1 }, new[] { (int)year[0]["visitZD"], (int)year[1]["visitZD"] });
            // a team member may not read the leader's overview
            var member = await Hosts.TorsaNex.SignIn(m1.PsnNum);
            Assert.False((bool)(await member.PostJson("/api/AppHome/GetVisitInfo", new { Day = true, code = me.PsnNum }))["success"]);
        }

        [Fact]
        public async Task J3_ChannelVisitStatisticsByLevel()
        {
            string tag = Tag();
            var (client, me, m1, _) = await Team(tag);
            // The leader's 五金 role in the 销售地图用 group, with no BuName.
            Role(me.PsnNum, "五金", "销售地图用", null);
            // Both customers belong to the leader and division 57. A has Level "38", and d is of
            // type 86 without a level; the assertions place them under A and 分销商, one customer
            // each.
            decimal a = Customer("A级" + tag, 87, me.Id, 57, "38"), d = Customer("分销" + tag, 86, me.Id, 57);
            Plan("WP_VisitPlanRecord", me.Id, a, 101, "00:00", DateTime.Now.AddDays(-1));
            Plan("WP_VisitPlanRecord", m1.Id, d, 101, "00:00", DateTime.Now.AddDays(-1));
            // Two type-87 visits, the leader's to A and m1's to d, plus a type-88 visit to A. The
            // channel figures leave the type-88 visit out, so visitQD is 1 for the leader and 2
            // for the team.
            Visit(me.Id, 87, a, 0, "M1", 5);
            Visit(m1.Id, 87, d, 0, "M1", 5);
            Visit(me.Id, 88, a, 0, "M1", 5);

            var rows = Data(await client.PostJson("/api/AppHome/GetQuDaoVisitInfo", new { Day = true }));
            // rows[0] is the leader's own row and rows[1] the team's. The team's plan count of 2
            // adds m1's plan for d.
            Assert.Equal(new[] { 1, 2 }, rows.Select(x => (int)x["plan"]));
            Assert.Equal(new[] { 1, 2 }, rows.Select(x => (int)x["visitQD"]));
            Assert.Equal(new[] { "A", "B", "C", "分销商" }, rows[0]["colName"].Select(x => (string)x));
            // visits (assigned customers) share: the personal row over the team's visits, the team row by who visited
            string Strip(JToken x) => System.Text.RegularExpressions.Regex.Replace((string)x, @"\(\d+家\)", "");
            Assert.Equal(new[] { "1家次 100%", "0家次 0%", "0家次 0%", "1家次 100%" }, rows[0]["colValue"].Select(Strip));
            // The team's two channel visits are split 50% each.
            Assert.Equal(new[] { "1家次 50%", "0家次 0%", "1家次 50%", "0家次 0%" }, rows[1]["colValue"].Select(Strip));
            // assigned customers by level: the A customer and the distributor
            Assert.All(rows, r => Assert.Equal(new[] { "(1家)", "(0家)", "(0家)", "(1家)" }, r["colValue"].Select(x => System.Text.RegularExpressions.Regex.Match((string)x, @"\(\d+家\)").Value)));
        }

        [Fact]
        public async Task J3_ChannelVisitStatisticsOtherDivisions()
        {
            string tag = Tag();
            var (client, me, m1, _) = await Team(tag);
            // The leader holds 汽保 and m1 holds 劳保, both in 销售地图用. The customers below sit in
            // divisions 59 and 58.
            Role(me.PsnNum, "汽保", "销售地图用", null);
            Role(m1.PsnNum, "劳保", "销售地图用", null);
            // q is a type-87 customer of level "51". Each person also has a type-86 distributor,
            // which appears only in the last column, with no visits.
            decimal q = Customer("百万" + tag, 87, me.Id, 59, "51");
            Customer("汽保分销" + tag, 86, me.Id, 59);
            Customer("劳保分销" + tag, 86, m1.Id, 58);
            Visit(me.Id, 87, q, 0, "M1", 5);

            // a distributor counts only under 分销商
            var rows = Data(await client.PostJson("/api/AppHome/GetQuDaoVisitInfo", new { Day = true }));
            Assert.All(rows, r => Assert.Equal(new[] { "0家次(0家) 0%", "1家次(1家) 100%", "0家次(0家) 0%", "0家次(1家) 0%" }, r["colValue"].Select(x => (string)x)));
            // Asking for m1, who holds 劳保, gives three columns instead of four and no percentages,
            // and only his distributor is counted.
            var his = Data(await client.PostJson("/api/AppHome/GetQuDaoVisitInfo", new { Day = true, code = m1.PsnNum }));
            Assert.All(his, r => Assert.Equal(new[] { "0家次(0家) ", "0家次(0家) ", "0家次(1家) " }, r["colValue"].Select(x => (string)x)));
        }

        [Fact]
        public async Task J4_ExportVisitSummary()
        {
            string tag = Tag();
            var (client, me, m1, m2) = await Team(tag);
            // Two 销售地图用 roles for the leader; the channel export shows 五金 in its first column.
            Role(me.PsnNum, "五金", "销售地图用", null);
            Role(me.PsnNum, "SFA渠道", "销售地图用", null);
            // Customers of levels "38" and "39". The leader visits A (type 88, 100) and B (type
            // 87, 50), m1 visits A (type 88, 30), and only v1 is approved.
            decimal a = Customer("A级" + tag, 87, me.Id, 57, "38"), b = Customer("B级" + tag, 87, me.Id, 57, "39");
            long v1 = Visit(me.Id, 88, a, 100, "M3", 5);
            Visit(me.Id, 87, b, 50, "M4", 5);
            Visit(m1.Id, 88, a, 30, "M5", 5);
            Db.Execute("INSERT INTO DV_DailyVisitApproval (DayVistId, ApprovalStatues) VALUES (@v1, 1)", new { v1 });
            // An audited order of 1000 for the leader; unlike in J2, approvalprocessstate is left
            // unset.
            Db.Execute("INSERT INTO SU_OrderUpload (auditstate, ordermoney, refsalesmangerpersonid, time) VALUES (1, 1000, @Id, NOW())", new { me.Id });
            string month = DateTime.Now.ToString("yyyy-MM");

            // The terminal template ends at column 10 and the channel template at column 16. Both
            // list the chosen people from row 2 on, in the order given in SaleIdList.
            foreach (var (type, template) in new[] { ("终端", 10), ("渠道", 16) })
            {
                // StartTime and EndTime are yyyy-MM months, and visittype chooses the template.
                var response = await client.Post("/api/AppHome/ExportVisitInfolist", new { StartTime = month, EndTime = month, SaleIdList = new[] { me.Id, m1.Id }, visittype = type });
                // FileNameStar is the RFC 5987 form of the Content-Disposition file name, which
                // carries the non-ASCII name.
                Assert.Equal("首页数据导出.xlsx", response.Content.Headers.ContentDisposition.FileNameStar);
                using var workbook = new XLWorkbook(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
                var sheet = workbook.Worksheet("首页数据导出");
                Assert.Equal(template, sheet.LastColumnUsed().ColumnNumber());
                Assert.Equal(new[] { "经理" + tag, "组员一" + tag }, new[] { sheet.Cell(2, 3).GetText(), sheet.Cell(3, 3).GetText() });
                Assert.Equal($"{month}到{month}", sheet.Cell(2, 4).GetText());
                if (type == "终端")
                {
                    // terminal and channel visits, unapproved, reviewed, amount, the person's approved orders
                    Assert.Equal(new[] { 1, 1, 1, 1, 150, 1000 }, Enumerable.Range(5, 6).Select(c => (int)sheet.Cell(2, c).GetDouble()));
                    // m1 has only his unapproved type-88 visit of 30 and no order. The leader's
                    // 150 is 100 + 50.
                    Assert.Equal(new[] { 1, 0, 1, 0, 30, 0 }, Enumerable.Range(5, 6).Select(c => (int)sheet.Cell(3, c).GetDouble()));
                }
                else
                {
                    Assert.Equal("五金", sheet.Cell(2, 1).GetText());
                    // Column 5 counts the leader's two customers. The first two level columns read
                    // 1/1 and the last two 0/0.
                    Assert.Equal(2, sheet.Cell(2, 5).GetDouble());
                    Assert.Equal(new[] { "1/1", "1/1", "0/0", "0/0" }, Enumerable.Range(6, 4).Select(c => sheet.Cell(2, c).GetText()));
                }
            }
            // a customer visited again counts once; a person without an account still gets a row
            Visit(me.Id, 87, a, 0, "M4", 5);
            // m2 loses the AC_SysUsers row for his PsnNum but keeps his person row; the export
            // still names him in row 3.
            Db.Execute("DELETE FROM AC_SysUsers WHERE UserName = @PsnNum", new { m2.PsnNum });
            var again = await client.Post("/api/AppHome/ExportVisitInfolist", new { StartTime = month, EndTime = month, SaleIdList = new[] { me.Id, m2.Id }, visittype = "渠道" });
            var rows = new XLWorkbook(new MemoryStream(await again.Content.ReadAsByteArrayAsync())).Worksheet("首页数据导出");
            Assert.Equal(new[] { "1/1", "组员二" + tag }, new[] { rows.Cell(2, 6).GetText(), rows.Cell(3, 3).GetText() });
            // a month without its "-MM" part gets a message in place of the workbook
            Assert.Null((await client.Post("/api/AppHome/ExportVisitInfolist", new { StartTime = "2024", EndTime = month, visittype = "终端" })).Content.Headers.ContentDisposition);
        }

        [Fact]
        public async Task J5_DownloadSalesOrderAttachmentsAsZip()
        {
            string tag = Tag();
            var (client, me, m1, _) = await Team(tag);
            // Attachment paths below are appended to the application's base directory, so the
            // folder must exist before the files are written.
            Directory.CreateDirectory(AppContext.BaseDirectory + "UploadFiles/SalesOrder");
            // an order of the year without an attachment comes first in the join
            Db.Execute("INSERT INTO SU_OrderUpload (auditstate, ordermoney, refsalesmangerpersonid, time) VALUES (1, 1, @Id, NOW())", new { me.Id });
            foreach (var who in new[] { me, m1 })
            {
                // Each order's file holds "PDF" plus its owner's PsnNum, so an archive's contents
                // show whose orders it took.
                long order = Db.Insert("INSERT INTO SU_OrderUpload (auditstate, ordermoney, refsalesmangerpersonid, time) VALUES (1, 1, @Id, NOW())", new { who.Id });
                string path = $"/UploadFiles/SalesOrder/so_{tag}_{order}.pdf";
                File.WriteAllText(AppContext.BaseDirectory + path, "PDF" + who.PsnNum);
                // SourceId is written as text. FilePath starts with a slash and is appended to
                // BaseDirectory as written.
                Db.Execute("INSERT INTO BA_Attachment (CodeBusinessType, SourceId, FilePath) VALUES ('SalesOrder', @order, @path)", new { order = order.ToString(), path });
            }
            // isteam=n with code "null" gives the signed-in person's own orders, and isteam=y with
            // an empty code gives the whole team's. The order without an attachment adds no entry.
            var mine = await Zip(await client.GetAsync("/api/AppHome/AppBatchDownLoad?isteam=n&code=null"));
            Assert.Equal(new[] { "PDF" + me.PsnNum }, mine);
            var team = await Zip(await client.GetAsync("/api/AppHome/AppBatchDownLoad?isteam=y&code="));
            // Sorting puts the leader's entry last (false before true), so the archive's own order
            // does not matter.
            Assert.Equal(new[] { "PDF" + m1.PsnNum, "PDF" + me.PsnNum }, team.OrderBy(x => x == "PDF" + me.PsnNum));
            var his = await Zip(await client.GetAsync("/api/AppHome/AppBatchDownLoad?isteam=n&code=" + m1.PsnNum));
            // isteam=n with a member's PsnNum gives only that member's orders.
            Assert.Equal(new[] { "PDF" + m1.PsnNum }, his);
            var stranger = await Hosts.TorsaNex.SignIn(People.Create().PsnNum);
            // A person outside the team asking for m1's orders gets a JSON refusal, not an
            // archive.
            Assert.False((bool)Hosts.Parse(await stranger.GetStringAsync("/api/AppHome/AppBatchDownLoad?isteam=n&code=" + m1.PsnNum))["success"]);
            // an administrator's download elsewhere covers every order: the files stay in this test
            Db.Execute("DELETE FROM BA_Attachment WHERE FilePath LIKE @p", new { p = $"/UploadFiles/SalesOrder/so_{tag}_%" });
        }

        /// <summary>Sets the state of a new row of the table through the service's state endpoint; returns the answer and the state stored afterwards.</summary>
        private static async Task<(string Answer, int State)> SetState(string table, string url, bool state)
        {
            var (client, _) = await SignIn();
            // The row starts in the opposite state, so a stored value equal to state shows that
            // the endpoint wrote it. Example: state false inserts State 1 and expects 0
            // afterwards.
            decimal id = Db.Insert($"INSERT INTO {table} (State) VALUES (@state)", new { state = !state });
            string answer = (string)Data(await client.PostJson(url, new { Id = id, state }));
            // State is read as an int, 0 or 1, to match the tuples the tests compare with.
            return (answer, Db.Scalar<int>($"SELECT State FROM {table} WHERE Id = @id", new { id }));
        }

        [Fact]
        public async Task J6_ListCompetingGoods()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            decimal bu1 = NamedRole("五金BU" + tag), bu2 = NamedRole("劳保BU" + tag);
            // BUid holds a comma-separated list of role ids: the open brand belongs to both
            // divisions, and the closed brand to bu2 alone.
            Db.Execute("INSERT INTO SFA_CompetingGoods (BrandName, BUid, State) VALUES (@open, @both, 1), (@closed, @bu2, 0)", new { open = "品牌" + tag, both = $"{bu1},{bu2}", closed = "品牌" + tag + "B", bu2 = bu2.ToString() });
            static string Row(JToken x) => $"{x["brandName"]}|{x["buName"]}|{x["stateName"]}";

            // buId 0 leaves the division filter out. With one row per page, page 2 of the two
            // matches is the closed brand, shown under its division name and 关闭.
            var page = Data(await client.PostJson("/api/CompetingGoods/GetCompetingGoodsList", new { brandName = "品牌" + tag, buId = 0, pageIndex = 2, pageSize = 1 }));
            Assert.Equal(new[] { 2, 2 }, new[] { (int)page["totalItemCount"], (int)page["pageCount"] });
            Assert.Equal($"品牌{tag}B|劳保BU{tag}|关闭", Row(page["dataList"].Single()));
            // a division no longer there shows no name; an id that only contains the division's id is another division
            decimal gone = NamedRole("撤销BU" + tag);
            Db.Execute("DELETE FROM AC_SysRoles WHERE Id = @gone", new { gone });
            // One brand lists bu1 with a deleted role. The other lists "9" followed by bu1's
            // digits, an id that only contains bu1's id.
            Db.Execute("INSERT INTO SFA_CompetingGoods (BrandName, BUid, State) VALUES (@old, @ids, 1), (@other, @longer, 1)", new { old = "旧" + tag, ids = $"{bu1},{gone}", other = "他" + tag, longer = "9" + bu1 });
            var byBu = Data(await client.PostJson("/api/CompetingGoods/GetCompetingGoodsList", new { brandName = tag, buId = (long)bu1, pageIndex = 1, pageSize = 10 }));
            // Several division names are joined with 、. The deleted role adds nothing to 旧's
            // names, and the "9" brand is not among bu1's rows.
            Assert.Equal(new[] { $"品牌{tag}|五金BU{tag}、劳保BU{tag}|打开", $"旧{tag}|五金BU{tag}|打开" }, byBu["dataList"].Select(Row));
        }

        [Fact]
        public async Task J7_MaintainCompetingGoods()
        {
            string tag = Tag();
            var (client, me) = await SignIn("竞品员" + tag);
            decimal bu1 = NamedRole("五金BU" + tag), bu2 = NamedRole("劳保BU" + tag);
            // buId is an array of role ids. A blank name and an empty array are each answered with
            // their own message, checked next.
            Assert.Equal("提交成功", (string)Data(await client.PostJson("/api/CompetingGoods/AddCompetingGoods", new { brandName = "品牌" + tag, buId = new[] { (long)bu1, (long)bu2 } })));
            Assert.Equal("请输入品牌名称！", (string)Data(await client.PostJson("/api/CompetingGoods/AddCompetingGoods", new { brandName = " ", buId = new[] { (long)bu2 } })));
            Assert.Equal("请选择事业部！", (string)Data(await client.PostJson("/api/CompetingGoods/AddCompetingGoods", new { brandName = "x", buId = new decimal[0] })));
            decimal id = Db.Scalar<decimal>("SELECT Id FROM SFA_CompetingGoods WHERE BrandName = @name", new { name = "品牌" + tag });

            // The details return buId as the list of ids given at creation, in the same order.
            Assert.Equal(new[] { bu1, bu2 }, Data(await client.PostJson("/api/CompetingGoods/CompetingGoodsDetails", new { id }))["buId"].Select(x => (decimal)x));
            Assert.Equal("提交成功", (string)Data(await client.PostJson("/api/CompetingGoods/UpdateCompetingGoods", new { id, brandName = "改" + tag, buId = new[] { (long)bu2 } })));
            // the edit leaves the creator and the state as they were
            Assert.Equal($"改{tag}|{bu2}|竞品员{tag}|{me.Id}|1", Db.Scalar<string>("SELECT CONCAT_WS('|', BrandName, BUid, Creater, IdCreater, State) FROM SFA_CompetingGoods WHERE Id = @id", new { id }));
            // An id of -1 matches no row, and the update answers success false.
            Assert.False((bool)(await client.PostJson("/api/CompetingGoods/UpdateCompetingGoods", new { id = -1, brandName = "改" + tag, buId = new[] { (long)bu2 } }))["success"]);
        }

        [Fact]
        public async Task J8_ToggleCompetingGoods()
        {
            Assert.Equal(("修改成功", 0), await SetState("SFA_CompetingGoods", "/api/CompetingGoods/UpdateGoodsState", false));
            var (client, _) = await SignIn();
            // An unknown id is answered with success false and the message 修改失败.
            var unknown = await client.PostJson("/api/CompetingGoods/UpdateGoodsState", new { Id = -1, state = false });
            Assert.False((bool)unknown["success"]);
            Assert.Equal("修改失败", (string)unknown["msg"]);
        }

        [Fact]
        public async Task J9_ContactFormDropdowns()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            // Department and position types are children of the root rows 部门类别 and 职位类别, found or
            // made by name.
            decimal dept = En("部门类别"), position = En("职位类别");
            decimal d1 = En("采购部" + tag, null, dept), d2 = En("技术部" + tag, null, dept);
            En("经理" + tag, null, position);
            var depts = Data(await client.PostJson("/api/Contacts/DepartmentTypeList"));
            // This test's two departments come back in the order they were made, d1 before d2.
            Assert.Equal(new[] { d1, d2 }, depts.Where(x => ((string)x["name"]).EndsWith(tag)).Select(x => (decimal)x["id"]));
            Assert.Contains("经理" + tag, Names(Data(await client.PostJson("/api/Contacts/PositionTypeList"))));
        }

        [Fact]
        public async Task J10_MaintainContact()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            // A separate administrator client, used later to move the contact to another sales
            // person.
            var adminClient = await Hosts.TorsaNex.SignIn(People.Admin(People.Create()).PsnNum);
            var sales = People.Create("销售甲" + tag);
            var other = People.Create("销售乙" + tag);
            decimal bu = NamedRole("汽保BU" + tag), dept = En("采购部" + tag), position = En("工程师" + tag);
            // The customer's SalesRepresentativer is sales, and the details report that person as
            // salesName.
            decimal customer = Customer("客户" + tag, sales: sales.Id);
            var contact = new { idDivision = bu, idCustomer = customer, name = "张三", deptTypeId = dept, deptDescribe = "采购", positionType = position, positionDescribe = "工", landline = "021", phone = "138", mail = "a@b.c" };
            Assert.Equal("提交成功", (string)Data(await client.PostJson("/api/Contacts/AddContacts", contact)));
            // Without idDivision the contact is refused with a message.
            Assert.Equal("请选择人员所属事业部", (string)(await client.PostJson("/api/Contacts/AddContacts", new { idCustomer = customer, name = "x" }))["msg"]);
            decimal id = Db.Scalar<decimal>("SELECT Id FROM CUS_Contacts WHERE IdCustomer = @customer", new { customer });

            var details = Data(await client.PostJson("/api/Contacts/ContactsDetails", new { id }));
            Assert.Equal(new[] { "客户" + tag, "张三", "采购部" + tag, "工程师" + tag, "汽保BU" + tag, "销售甲" + tag },
                new[] { "customername", "name", "deptTypename", "positionname", "division", "salesName" }.Select(k => (string)details[k]));

            // The edit names other as SalesRepresentativer. It is sent first by the plain user and
            // then, with the same body, by the administrator client.
            var edit = new { id, idDivision = bu, idCustomer = customer, name = "李四", deptTypeId = dept, deptDescribe = "d", positionType = position, positionDescribe = "p", landline = "1", phone = "139", mail = "m", SalesRepresentativer = other.Id };
            Assert.Equal("编辑成功", (string)Data(await client.PostJson("/api/Contacts/UpdateContacts", edit)));
            // only an administrator moves the contact to another sales representative
            Assert.Equal($"李四|139|{sales.Id}", Db.Scalar<string>("SELECT CONCAT_WS('|', Name, MobilePhone, SalesPersonId) FROM CUS_Contacts WHERE Id = @id", new { id }));
            Data(await adminClient.PostJson("/api/Contacts/UpdateContacts", edit));
            Assert.Equal("销售乙" + tag, (string)Data(await client.PostJson("/api/Contacts/ContactsDetails", new { id }))["salesName"]);
            // A name made of digits fails the name check even though the rest of the body is
            // missing.
            Assert.Equal("名字只能填写中文或字母且不可混用", (string)(await client.PostJson("/api/Contacts/UpdateContacts", new { id, idDivision = bu, name = "123" }))["msg"]);
        }

        [Fact]
        public async Task J11_ToggleContact()
        {
            // Contacts use the same state toggle: state false on a row of State 1 stores 0.
            Assert.Equal(("修改成功", 0), await SetState("CUS_Contacts", "/api/Contacts/UpdateState", false));
        }

        [Fact]
        public async Task J12_ReassignContactsFromExcel()
        {
            string tag = Tag();
            // user is a plain person; client belongs to an administrator.
            var (user, _) = await SignIn();
            var client = await Hosts.TorsaNex.SignIn(People.Admin(People.Create()).PsnNum);
            var sales = People.Create();
            // Both contacts carry the tag as their name, so the counts below find exactly these
            // two.
            decimal c1 = Db.Insert("INSERT INTO CUS_Contacts (Name) VALUES (@tag)", new { tag }), c2 = Db.Insert("INSERT INTO CUS_Contacts (Name) VALUES (@tag)", new { tag });
            // Header, then one row per contact: 序号, contact id, and the PsnNum of the new sales
            // person.
            var ok = Sheet(new[] { "序号", "联系人ID", "销售工号" }, new[] { "1", c1.ToString(), sales.PsnNum }, new[] { "2", c2.ToString(), sales.PsnNum });
            // only an administrator moves contacts to another sales representative
            Assert.Equal("当前人员不是管理员无法修改销售代表！", (string)Hosts.Parse(await (await user.PostFile("/api/Contacts/UploadContactsUpdate", "file", "c.xlsx", ok)).Content.ReadAsStringAsync())["msg"]);
            // The refused upload moved neither contact.
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM CUS_Contacts WHERE Name = @tag AND SalesPersonId = @Id", new { tag, sales.Id }));
            Assert.Equal("导入成功！", (string)Data(Hosts.Parse(await (await client.PostFile("/api/Contacts/UploadContactsUpdate", "file", "c.xlsx", ok)).Content.ReadAsStringAsync())));
            Assert.Equal(2, Db.Scalar<int>("SELECT COUNT(*) FROM CUS_Contacts WHERE Name = @tag AND SalesPersonId = @Id", new { tag, sales.Id }));

            // An unknown PsnNum and an unknown contact id are each refused with a message naming
            // the bad value.
            var unknownSales = Sheet(new[] { "序号", "联系人ID", "销售工号" }, new[] { "1", c1.ToString(), "NOPE" + tag });
            Assert.Equal($"销售代表UserID：NOPE{tag}，系统无法识别！", (string)Hosts.Parse(await (await client.PostFile("/api/Contacts/UploadContactsUpdate", "file", "c.xlsx", unknownSales)).Content.ReadAsStringAsync())["msg"]);
            var unknownContact = Sheet(new[] { "序号", "联系人ID", "销售工号" }, new[] { "1", "-5", sales.PsnNum });
            Assert.Equal("id：-5，联系人不存在！", (string)Hosts.Parse(await (await client.PostFile("/api/Contacts/UploadContactsUpdate", "file", "c.xlsx", unknownContact)).Content.ReadAsStringAsync())["msg"]);
        }

        [Fact]
        public async Task J13_ListIndustries()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            // Industry types are children of 行业库分类: one named after the national standard and one
            // that is the test's own.
            decimal root = En("行业库分类"), gb = En("GB/T 4754-2017", null, root), own = En("自定义" + tag, null, root);
            // The standard's industry is open (State 1), the test's own type's industry is closed
            // (0).
            Db.Execute("INSERT INTO SFA_Industry (IndustryName, BUName, State, TypeId) VALUES (@gbName, @bu, 1, @gb), (@ownName, @bu, 0, @own)", new { gbName = "制造" + tag, ownName = "零售" + tag, bu = "BU" + tag, gb, own });

            // industryName matches the tag contained in both names, and buName the tagged division
            // name.
            var page = Data(await client.PostJson("/api/Industry/GetIndustryList", new { industryName = tag, buName = "BU" + tag, pageIndex = 1, pageSize = 10 }));
            Assert.Equal(2, (int)page["totalItemCount"]);
            // industries of the national standard (GB/T 4754-2017) are not to be edited
            Assert.Equal(new[] { $"制造{tag}:打开:False", $"零售{tag}:关闭:True" }, page["dataList"].Select(x => $"{x["industryName"]}:{x["state"]}:{x["isUpdate"]}"));
        }

        [Fact]
        public async Task J14_MaintainIndustry()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            // IndustryCode is the bare tag, so the edit below replaces the code as well.
            decimal id = Db.Insert("INSERT INTO SFA_Industry (IndustryCode, IndustryName) VALUES (@tag, @name)", new { tag, name = "零售" + tag });

            // A code of digits with a dot is accepted and A01 is refused with the format message.
            // The refused edit leaves the first edit's values in place.
            Assert.Equal("提交成功", (string)Data(await client.PostJson("/api/Industry/UpdateIndustry", new { id, industryCode = "12.345", industryName = "零售改" + tag, memo = "mm", firstClass = "F", secondClass = "S", thirdClass = "T" })));
            Assert.Equal("行业代码格式输入不对，请重新输入", (string)(await client.PostJson("/api/Industry/UpdateIndustry", new { id, industryCode = "A01", industryName = "x" }))["msg"]);
            var details = Data(await client.PostJson("/api/Industry/IndustryDetails", new { id }));
            Assert.Equal("12.345|零售改" + tag + "|mm|F|S|T", string.Join("|", new[] { "industryCode", "industryName", "memo", "firstClass", "secondClass", "thirdClass" }.Select(k => (string)details[k])));
        }

        [Fact]
        public async Task J15_ToggleIndustry()
        {
            // The row starts at State 0, and state true stores 1.
            Assert.Equal(("修改成功", 1), await SetState("SFA_Industry", "/api/Industry/UpdateIndustryState", true));
        }

        [Fact]
        public async Task J16_ImportIndustriesWithDuplicateCheck()
        {
            string tag = Tag();
            var (client, _) = await SignIn("导入员" + tag);
            decimal root = En("行业库分类"), type = En("类" + tag, null, root);
            // An existing closed industry named 旧 with the code tag + "1", which the first sheet
            // row reuses.
            Db.Execute("INSERT INTO SFA_Industry (IndustryCode, IndustryName, State, TypeId) VALUES (@code, '旧', 0, @type)", new { code = tag + "1", type });
            string[] header = { "分类", "代码", "名称", "备注", "一级", "二级", "三级", "事业部" };
            // Two rows in the header's eight columns: one with the existing code and one with a
            // new code. The type is matched by its name under 行业库分类.
            var sheet = Sheet(header, new[] { "类" + tag, tag + "1", "覆盖" + tag, "备注", "一", "二", "三", "BU" }, new[] { "类" + tag, tag + "2", "新增" + tag, "", "一", "", "", "BU" });
            async Task<JToken> Post(string route, byte[] file) => Hosts.Parse(await (await client.PostFile("/api/Industry/" + route, "file", "i.xlsx", file)).Content.ReadAsStringAsync());

            // InputIndustryRepeat only reports the clash with the existing code;
            // InputIndustryExcel then writes both rows.
            Assert.Equal($"行业代码：{tag}1 系统已存在，是否要进行覆盖导入？", (string)Data(await Post("InputIndustryRepeat", sheet)));
            Assert.Equal("导入成功", (string)Data(await Post("InputIndustryExcel", sheet)));
            // After the import both rows are open (State 1), carry their first class and the
            // importer's name as Creater, and the old row has its new name.
            Assert.Equal($"{tag}1:覆盖{tag}:1:一:导入员{tag},{tag}2:新增{tag}:1:一:导入员{tag}",
                Db.Scalar<string>("SELECT GROUP_CONCAT(CONCAT_WS(':', IndustryCode, IndustryName, State, FirstClass, Creater) ORDER BY IndustryCode) FROM SFA_Industry WHERE IndustryCode LIKE @p", new { p = tag + "%" }));

            var unknown = Sheet(header, new[] { "无此类" + tag, tag + "3", "x", "", "", "", "", "" });
            // An unknown type causes no code clash, so the check answers an empty string. The
            // import refuses the sheet and writes no row.
            Assert.Equal("", (string)Data(await Post("InputIndustryRepeat", unknown)));
            Assert.Equal($"行业分类：无此类{tag}不存在！", (string)(await Post("InputIndustryExcel", unknown))["msg"]);
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM SFA_Industry WHERE IndustryCode = @c", new { c = tag + "3" }));
        }

        [Fact]
        public async Task J17_ListProducts()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            decimal cleco = NamedRole("Cleco"), other = NamedRole("其他" + tag);
            // The Cleco product is open, and the other division's product is stopped.
            Db.Execute("INSERT INTO SFA_Product (ProductCode, ProductName, BuId, State) VALUES (@first, '扳手', @cleco, 1), (@second, '螺丝刀', @other, 0)", new { first = tag + "1", second = tag + "2", cleco, other });

            var page = Data(await client.PostJson("/api/Product/GetProductList", new { productCode = tag, pageIndex = 1, pageSize = 10 }));
            // only products of Cleco, Weller and Apex are to be edited
            Assert.Equal(new[] { "Cleco:True:启用", $"其他{tag}:False:停用" }, page["dataList"].Select(x => $"{x["buName"]}:{x["isUpdate"]}:{x["state"]}"));
            // productName matches part of the name: 螺丝 finds only 螺丝刀.
            var byName = Data(await client.PostJson("/api/Product/GetProductList", new { productCode = tag, productName = "螺丝", pageIndex = 1, pageSize = 10 }));
            Assert.Equal(tag + "2", (string)byName["dataList"].Single()["productCode"]);
        }

        [Fact]
        public async Task J18_ProductFormDropdowns()
        {
            var (client, me) = await SignIn();
            var left = People.Create();
            // left gets a leave date of now, and the person list must no longer contain him.
            Db.Execute("UPDATE OR_Person SET LeaveDate = NOW() WHERE Id = @Id", new { left.Id });
            NamedRole("Cleco");
            decimal other = NamedRole("其他" + Tag());

            var bus = Names(Data(await client.PostJson("/api/Product/GetBUList", new { isAll = true })));
            Assert.Contains("Cleco", bus);
            // Assert.Subset checks that the answer's set lies within Cleco, Weller and Apex, so
            // isAll true lists no other division.
            Assert.Subset(new HashSet<string> { "Cleco", "Weller", "Apex" }, bus.ToHashSet());
            // With isAll false the list also has divisions outside those three, the test's own
            // included.
            Assert.Contains(other, Data(await client.PostJson("/api/Product/GetBUList", new { isAll = false })).Select(x => (decimal)x["id"]));
            var persons = Data(await client.PostJson("/api/Product/GetPersonList")).Select(x => (decimal)x["id"]).ToList();
            Assert.Contains(me.Id, persons);
            Assert.DoesNotContain(left.Id, persons);
        }

        [Fact]
        public async Task J19_MaintainProduct()
        {
            string tag = Tag();
            var (client, me) = await SignIn("产品经理" + tag);
            decimal cleco = NamedRole("Cleco"), weller = NamedRole("Weller");
            // Dates are yyyy-MM-dd strings, and the price keeps its decimal 12.5.
            Assert.Equal("提交成功！", (string)Data(await client.PostJson("/api/Product/AddProduct", new { productCode = tag, productName = "扳手", buId = cleco, productInfo = "i", planlistedDate = "2026-01-01", mangerId = me.Id, productPrice = 12.5, listedDate = "2026-02-01" })));
            decimal id = Db.Scalar<decimal>("SELECT Id FROM SFA_Product WHERE ProductCode = @tag", new { tag });

            var details = Data(await client.PostJson("/api/Product/ProductDetails", new { id }));
            Assert.Equal(new[] { "扳手", "产品经理" + tag }, new[] { (string)details["productName"], (string)details["mangername"] });
            Assert.Equal(12.5m, (decimal)details["productPrice"]);
            // The update leaves listedDate out, so the details then show it empty, and the
            // division becomes Weller.
            Assert.Equal("提交成功！", (string)Data(await client.PostJson("/api/Product/UpdateProduct", new { id, productCode = tag, productName = "扳手改", buId = weller, mangerId = me.Id, productPrice = 20, downDate = "2027-01-01" })));
            details = Data(await client.PostJson("/api/Product/ProductDetails", new { id }));
            Assert.Equal($"扳手改|{weller}|", $"{details["productName"]}|{(decimal)details["buId"]}|{details["listedDate"]}");
        }

        [Fact]
        public async Task J20_ToggleProduct()
        {
            Assert.Equal(("修改成功", 1), await SetState("SFA_Product", "/api/Product/UpdateProductState", true));
        }

        /// <summary>A project type with two stages of unique Sn, tasks on the first, and the lookups a project form uses.</summary>
        private sealed class ProjectSetup
        {
            /// <summary>
            /// Bu and the stage, task and lookup ids are filled by Project; Tag and Sn are set once
            /// per instance.
            /// </summary>
            public string Tag = TorsaNexTests.Tag();
            public decimal Bu, Stage1, Stage2, Task1, Task2, Terminal, Dealer, Coop1, Coop2, Func1, Func2, Ind1, Ind2, Contact1, Contact2;
            /// <summary>
            /// A random Sn in 1000–999999 keeps this setup's stages apart from those of other runs.
            /// Stage2 takes Sn + 1, the stage that EnterNextStage moves to.
            /// </summary>
            public int Sn = new Random().Next(1000, 1000000);
        }

        private static async Task<(HttpClient C, (string PsnNum, decimal Id) Me, (string PsnNum, decimal Id) M, ProjectSetup S)> Project()
        {
            var s = new ProjectSetup();
            var (client, me) = await SignIn("项目经理" + s.Tag);
            var m = People.Create("成员" + s.Tag);
            // The division is a new role granted to the leader. Lists that match on a division
            // name look for "BU" + Tag.
            s.Bu = Role(me.PsnNum, "BU" + s.Tag);
            decimal type = En("项目", "客户类型"), terminal = En("终端", "客户类型");
            // Both stages belong to the 项目 customer type, with consecutive Sn.
            s.Stage1 = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn, Definition) VALUES (@type, @name, @sn, 'd1')", new { type, name = "立项" + s.Tag, sn = s.Sn });
            s.Stage2 = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn, Definition) VALUES (@type, @name, @sn, 'd2')", new { type, name = "方案" + s.Tag, sn = s.Sn + 1 });
            // Two tasks on the first stage for this division; J24 marks them finished.
            s.Task1 = Db.Insert("INSERT INTO DV_StageTask (BuId, IdStage, IdType, Task) VALUES (@Bu, @Stage1, @type, '调研')", new { s.Bu, s.Stage1, type });
            s.Task2 = Db.Insert("INSERT INTO DV_StageTask (BuId, IdStage, IdType, Task) VALUES (@Bu, @Stage1, @type, '报价')", new { s.Bu, s.Stage1, type });
            // Two level types and the city 苏州市, used by the terminal below.
            decimal lv1 = En("A级" + s.Tag), lv2 = En("B级" + s.Tag), city = Db.Insert("INSERT INTO BA_SysArea (Name) VALUES ('苏州市')");
            s.Terminal = Customer("终端" + s.Tag, terminal, me.Id, s.Bu);
            // TeminalLevel holds the two level ids joined by a full-width comma, and the details
            // print the names joined by 、.
            Db.Execute("UPDATE CUS_Customer SET TeminalLevel = @level, City = @city WHERE Id = @Terminal", new { level = $"{lv1}，{lv2}", city, s.Terminal });
            // A second terminal of the same division, belonging to the member; the terminal list
            // must not show it to the leader.
            Customer("终端他人" + s.Tag, terminal, m.Id, s.Bu);
            s.Dealer = Customer("经销商" + s.Tag, sales: m.Id);
            // Set up for form 7 on the column SalesRepresentativer; with it, the leader's terminal
            // list holds only his own terminal.
            OwnRowsPermission(me.PsnNum, 7, "SalesRepresentativer");
            decimal coop = En("合作模式", "合作模式"), func = En("联系人作用", "联系人作用");
            (s.Coop1, s.Coop2) = (En("直销" + s.Tag, null, coop), En("代理" + s.Tag, null, coop));
            (s.Func1, s.Func2) = (En("决策人" + s.Tag, null, func), En("使用人" + s.Tag, null, func));
            // Two open industries of the division and one closed, which the industry lists leave
            // out.
            s.Ind1 = Db.Insert("INSERT INTO SFA_Industry (IndustryName, BUName, State) VALUES (@name, @bu, 1)", new { name = "汽车" + s.Tag, bu = "BU" + s.Tag });
            s.Ind2 = Db.Insert("INSERT INTO SFA_Industry (IndustryName, BUName, State) VALUES (@name, @bu, 1)", new { name = "电子" + s.Tag, bu = "BU" + s.Tag });
            Db.Execute("INSERT INTO SFA_Industry (IndustryName, BUName, State) VALUES ('关闭', @bu, 0)", new { bu = "BU" + s.Tag });
            // Both contacts belong to the leader's terminal, in the order 王工, 赵工.
            s.Contact1 = Db.Insert("INSERT INTO CUS_Contacts (Name, IdCustomer, MobilePhone) VALUES ('王工', @Terminal, '135')", new { s.Terminal });
            s.Contact2 = Db.Insert("INSERT INTO CUS_Contacts (Name, IdCustomer, MobilePhone) VALUES ('赵工', @Terminal, '136')", new { s.Terminal });
            return (client, me, m, s);
        }

        /// <summary>
        /// Uploads one file as picFile together with idProject, which is 0 before the project
        /// exists, and returns the new attachment's idAtta.
        /// </summary>
        private static async Task<decimal> Cover(HttpClient client, decimal project, string name, string text) =>
            (decimal)Data(await Form(client, "/api/project/ProjectUploadAtta", new Dictionary<string, string> { ["idProject"] = project.ToString() }, ("picFile", name, System.Text.Encoding.UTF8.GetBytes(text))))["idAtta"];

        private static async Task<decimal> AddProject(HttpClient client, (string PsnNum, decimal Id) m, ProjectSetup s, decimal cover = 0)
        {
            // Creates the project at Stage1 with member m, the dealer, two chart rows and both
            // contacts. idAtta links a cover that was uploaded earlier, or none when it is 0.
            Assert.Equal("提交成功！", (string)Data(await client.PostJson("/api/project/AddProject", new
            {
                projectName = "项目" + s.Tag, idTerminalCustomer = s.Terminal, buId = s.Bu, idProjectPersonStr = new[] { (long)m.Id }, targetAmount = 100, possibility = 50, idStage = s.Stage1,
                idProjectType = s.Ind1, idCooperateType = s.Coop1, idDealerStr = s.Dealer.ToString(), keyDemand = "kd", keyFactor = "kf", successCause = "s", pauseCause = "p", failCause = "f",
                progressChartList = new[] { new { id = 0, date = "2026-01-01", idPerson = m.Id, task = "任务一", finishNumber = 1, memo = "m1" }, new { id = 0, date = "2026-02-01", idPerson = m.Id, task = "任务二", finishNumber = 2, memo = "m2" } },
                contactsList = new[] { new { idContacts = s.Contact1, idContactsFunction = s.Func1 }, new { idContacts = s.Contact2, idContactsFunction = s.Func2 } },
                idAtta = cover
            })));
            // Found by the tagged name, which only this setup uses.
            return Db.Scalar<decimal>("SELECT Id FROM PR_Project WHERE ProjectName = @name", new { name = "项目" + s.Tag });
        }

        /// <summary>
        /// What is stored of a project: name|type|cooperation|persons|dealers|stage, then its person rows, contacts (contact:function),
        /// progress chart (task:number) and stage tasks (finished:memo), each in the order written; what is missing is left out.
        /// </summary>
        private static string Stored(decimal id) => Db.Scalar<string>(
            "SELECT CONCAT_WS('|', ProjectName, IdProjectType, IdCooperateType, IdProjectPersonStr, IdDealerStr, IdStage, " +
            "(SELECT GROUP_CONCAT(IdPerson ORDER BY Id) FROM PR_ProjectPerson WHERE IdProject = @id), " +
            "(SELECT GROUP_CONCAT(CONCAT(IdContacts, ':', IdContactsFunction) ORDER BY Id) FROM PR_ProjectContacts WHERE IdProject = @id), " +
            "(SELECT GROUP_CONCAT(CONCAT(Task, ':', CAST(FinishNumber AS SIGNED)) ORDER BY Id) FROM PR_ProjectProgressChart WHERE IdProject = @id), " +
            "(SELECT GROUP_CONCAT(CONCAT(IsFinish, ':', Memo) ORDER BY Id) FROM PR_ProjectTask WHERE IdProject = @id)) FROM PR_Project WHERE Id = @id", new { id });

        [Fact]
        public async Task J21_ProjectFormDropdownsAndLookups()
        {
            var (client, me, m, s) = await Project();
            // A second person with exactly the member's name, holding a role. The person list
            // tells the two apart by appending the role name to the second.
            var sameName = People.Create("成员" + s.Tag);
            Role(sameName.PsnNum, "华东" + s.Tag);
            async Task<JToken> Post(string route, object body = null) => Data(await client.PostJson("/api/project/" + route, body));

            // This setup's stages are the ones ending with the tag, Stage1 before Stage2.
            Assert.Equal(new[] { s.Stage1, s.Stage2 }, (await Post("ProjectStageList")).Where(x => ((string)x["name"]).EndsWith(s.Tag)).Select(x => (decimal)x["id"]));
            Assert.Equal(new[] { "BU" + s.Tag }, Names(await Post("GetBUList")));
            // The list filters by division and search text, and the member's terminal stays out.
            var terminals = await Post("TerminalCustomerList", new { buid = s.Bu, searchValue = s.Tag, pageIndex = 1, pageSize = 10 });
            Assert.Equal(new[] { "终端" + s.Tag }, Names(terminals["dataList"]));
            var level = await Post("GetTerminalLevelAndSales", new { idTerminal = s.Terminal });
            Assert.Equal($"A级{s.Tag}、B级{s.Tag}|项目经理{s.Tag}", $"{level["levelStr"]}|{level["salesName"]}");
            // An unknown terminal answers an empty level and sales person instead of failing.
            var none = await Post("GetTerminalLevelAndSales", new { idTerminal = -1 });
            Assert.Equal("|", $"{none["levelStr"]}|{none["salesName"]}");
            Assert.Equal(new[] { "成员" + s.Tag, $"成员{s.Tag}华东{s.Tag}" }, Names(await Post("GetPersonList", new { searchValue = "成员" + s.Tag })));
            Assert.Equal(new[] { "汽车" + s.Tag, "电子" + s.Tag }, Names(await Post("GetIndustryListSearch", new { buid = s.Bu })));
            // Page 2 of size 1 over the two open industries is 电子, with pageCount 2.
            var industries = await Post("GetIndustryListSearch_Page", new { buid = s.Bu, searchValue = s.Tag, pageIndex = 2, pageSize = 1 });
            Assert.Equal("2|电子" + s.Tag, $"{industries["pageCount"]}|{industries["dataList"].Single()["name"]}");
            Assert.Equal(new[] { "直销" + s.Tag, "代理" + s.Tag }, Names(await Post("GetCooperateTypeList")).Where(x => x.EndsWith(s.Tag)));
            // Two open products and one stopped. The search for 扳 finds one, and the paged list
            // counts only the two open products.
            Db.Execute("INSERT INTO SFA_Product (ProductName, BuId, State) VALUES ('扳手', @Bu, 1), ('钳子', @Bu, 1), ('停用', @Bu, 0)", new { s.Bu });
            Assert.Equal(new[] { "扳手" }, Names(await Post("ProductListSearch", new { buid = s.Bu, searchValue = "扳" })));
            var products = await Post("ProductListSearch_page", new { buid = s.Bu, pageIndex = 1, pageSize = 1 });
            Assert.Equal("2|扳手", $"{products["totalItemCount"]}|{products["dataList"].Single()["name"]}");
            Assert.Equal(new[] { "王工", "赵工" }, Names(await Post("ContactsList", new { idTerminalCustomer = s.Terminal })));
            Assert.Equal(new[] { "决策人" + s.Tag, "使用人" + s.Tag }, Names(await Post("ContactsFunctionList")).Where(x => x.EndsWith(s.Tag)));
        }

        [Fact]
        public async Task J22_CreateProjectWithCover()
        {
            var (client, _, m, s) = await Project();
            // Covers uploaded before the project exists use project 0.
            decimal cover = await Cover(client, 0, "cover.png", "PNG");
            decimal spare = await Cover(client, 0, "spare.png", "X");
            // FilePath is appended to the base directory. Deleting the spare attachment must
            // remove its file as well.
            string sparePath = AppContext.BaseDirectory + Db.Scalar<string>("SELECT FilePath FROM BA_Attachment WHERE Id = @spare", new { spare });
            Assert.True(File.Exists(sparePath));
            Assert.Equal("删除成功", (string)Data(await client.PostJson("/api/project/DeleteProjectAtta", new { idAtta = spare })));
            Assert.False(File.Exists(sparePath));

            decimal id = await AddProject(client, m, s, cover);
            Assert.Equal($"项目{s.Tag}|{s.Ind1}|{s.Coop1}|{m.Id}|{s.Dealer}|{s.Stage1}|{m.Id}|{s.Contact1}:{s.Func1},{s.Contact2}:{s.Func2}|任务一:1,任务二:2", Stored(id));
            // Creating the project points the cover's SourceId at the new project id.
            Assert.Equal(id.ToString(), Db.Scalar<string>("SELECT SourceId FROM BA_Attachment WHERE Id = @cover", new { cover }));
            // a new cover replaces the old one
            decimal next = await Cover(client, id, "new.jpg", "JPG");
            // The lookup expects exactly one Project_atta row for the project, the new cover.
            Assert.Equal(next, Db.Scalar<decimal>("SELECT Id FROM BA_Attachment WHERE CodeBusinessType = 'Project_atta' AND SourceId = @id", new { id = id.ToString() }));
            // a request without a file keeps the cover; a file without extension replaces it
            Assert.False((bool)(await Form(client, "/api/project/ProjectUploadAtta", new Dictionary<string, string> { ["idProject"] = id.ToString() }))["success"]);
            Assert.Equal(next, Db.Scalar<decimal>("SELECT Id FROM BA_Attachment WHERE CodeBusinessType = 'Project_atta' AND SourceId = @id", new { id = id.ToString() }));
            // A file name without an extension still replaces the cover.
            decimal plain = await Cover(client, id, "readme", "R");
            Assert.Equal(plain, Db.Scalar<decimal>("SELECT Id FROM BA_Attachment WHERE CodeBusinessType = 'Project_atta' AND SourceId = @id", new { id = id.ToString() }));

            // a failed creation leaves no transaction open that holds the tables it read
            var (gone, who) = await SignIn();
            // Deleting the signed-in person's OR_Person row makes AddProject fail for this client.
            Db.Execute("DELETE FROM OR_Person WHERE Id = @Id", new { who.Id });
            Assert.False((bool)(await gone.PostJson("/api/project/AddProject", new { projectName = "无人" + s.Tag }))["success"]);
            // With lock_wait_timeout at one second, LOCK TABLES gives up at once if the failed
            // request still holds OR_Person, and the test fails instead of waiting.
            Db.Execute("SET SESSION lock_wait_timeout = 1; LOCK TABLES OR_Person WRITE; UNLOCK TABLES");
        }

        [Fact]
        public async Task J23_ViewProjectAndItsStages()
        {
            var (client, _, m, s) = await Project();
            decimal id = await AddProject(client, m, s);
            // A cover attachment inserted directly, and a visit to the project at Stage1 by 访客
            // with a memo.
            decimal cover = Db.Insert("INSERT INTO BA_Attachment (CodeBusinessType, SourceId) VALUES ('Project_atta', @id)", new { id = id.ToString() });
            Db.Execute("INSERT INTO DV_DayVisitRecord (IdProject, IdVisitStage, Creater, Memo, VisitTime, IdVisitType, VisitState, VisitCustomerId) VALUES (@id, @Stage1, '访客', '纪要', NOW(), 88, 1, @Terminal)", new { id, s.Stage1, s.Terminal });

            var p = Data(await client.PostJson("/api/project/ProjectDetails", new { id }));
            // The details turn ids into names: terminal, city, levels, division, stage, industry
            // type, cooperation mode, and the member as channelSales.
            Assert.Equal($"项目{s.Tag}|终端{s.Tag}|苏州市|A级{s.Tag}、B级{s.Tag}|BU{s.Tag}|立项{s.Tag}|汽车{s.Tag}|直销{s.Tag}|成员{s.Tag}",
                string.Join("|", new[] { "projectName", "terminalCustomerName", "customerCity", "levelStr", "buname", "stagename", "projectTypeName", "cooperateTypename", "channelSales" }.Select(k => (string)p[k])));
            Assert.Equal(new[] { m.Id }, p["idProjectPersonStr"].Select(x => (decimal)x));
            Assert.Equal(new[] { "王工:决策人" + s.Tag, "赵工:使用人" + s.Tag }, p["contactsList"].Select(x => $"{x["contactsname"]}:{x["contactsFunctionname"]}"));
            Assert.Equal(new[] { "任务一", "任务二" }, p["progressChartList"].Select(x => (string)x["task"]));
            Assert.Equal("访客:纪要:终端" + s.Tag, p["visitList"].Select(x => $"{x["personName"]}:{x["visitSummary"]}:{x["customerName"]}").Single());
            // The first stage's tasks are listed, not yet finished.
            Assert.Equal(new[] { "调研:False", "报价:False" }, p["projectTaskList"].Select(x => $"{x["taskName"]}:{x["isFinish"]}"));
            Assert.Equal(cover, (decimal)p["attaData"]["idAtta"]);

            var stages = Data(await client.PostJson("/api/project/VisitStageShow", new { idProject = id }));
            // sn is the Sn of the current stage, and isNowStage marks Stage1 only.
            Assert.Equal(s.Sn, (decimal)stages["sn"]);
            Assert.Equal(new[] { "立项" + s.Tag + ":True", "方案" + s.Tag + ":False" }, stages["visitStageList"].Where(x => ((string)x["stageName"]).EndsWith(s.Tag)).Select(x => $"{x["stageName"]}:{x["isNowStage"]}"));
        }

        [Fact]
        public async Task J24_EditProject()
        {
            var (client, me, m, s) = await Project();
            decimal id = await AddProject(client, m, s);
            // Id of the first chart row. Sending it back updates that row, id 0 adds a new one,
            // and 任务二, which is not sent, is gone afterwards.
            decimal chart = Db.Scalar<decimal>("SELECT MIN(Id) FROM PR_ProjectProgressChart WHERE IdProject = @id", new { id });
            var tasks = new[] { new { idTask = s.Task1, isFinish = true, memo = "完成" }, new { idTask = s.Task2, isFinish = false, memo = "未完" } };
            // Builds the whole edit body around the task list, so the two requests differ only in
            // the second task.
            object Edit(object taskList) => new
            {
                id = (int)id, projectName = "改" + s.Tag, idTerminalCustomer = s.Terminal, idProjectLeader = me.Id, idProjectPersonStr = new[] { (long)m.Id, (long)me.Id }, buId = s.Bu, targetAmount = 200, possibility = 80,
                idProjectType = s.Ind2, idCooperateType = s.Coop2, idDealerStr = new[] { (long)s.Dealer }, keyDemand = "kd2", keyFactor = "kf2", successCause = "s2", pauseCause = "p2", failCause = "f2",
                contactsList = new[] { new { idContacts = s.Contact2, idContactsFunction = s.Func1 } },
                ProgressChartList = new[] { new { id = chart, date = "2026-03-01", idPerson = m.Id, task = "任务一改", finishNumber = 5, memo = "改" }, new { id = 0m, date = "2026-04-01", idPerson = me.Id, task = "任务三", finishNumber = 3, memo = "新" } },
                projectTaskList = taskList
            };
            // the answer says whether every task of the stage is finished, so that the project may go on to the next stage
            Assert.False((bool)Data(await client.PostJson("/api/project/UpdateProject", Edit(tasks))));
            // An anonymous type of the same shape lets the array element be replaced in place.
            tasks[1] = new { idTask = s.Task2, isFinish = true, memo = "完成" };
            Assert.True((bool)Data(await client.PostJson("/api/project/UpdateProject", Edit(tasks))));

            // After the second edit: members m and the leader, one contact with function Func1,
            // chart rows 任务一改:5 and 任务三:3, and both tasks finished with memo 完成. The stage stays
            // Stage1.
            Assert.Equal($"改{s.Tag}|{s.Ind2}|{s.Coop2}|{m.Id},{me.Id}|{s.Dealer}|{s.Stage1}|{m.Id},{me.Id}|{s.Contact2}:{s.Func1}|任务一改:5,任务三:3|1:完成,1:完成", Stored(id));
        }

        [Fact]
        public async Task J25_AdvanceProjectStageAndViewThePastStage()
        {
            var (client, _, m, s) = await Project();
            decimal id = await AddProject(client, m, s);
            // A named cover, which the past stage's history must show.
            Db.Execute("INSERT INTO BA_Attachment (CodeBusinessType, SourceId, FileName) VALUES ('Project_atta', @id, @name)", new { id = id.ToString(), name = "封面" + s.Tag });

            // sn is the current stage's Sn; the project moves on to Stage2, the stage of Sn + 1.
            Assert.Equal("操作成功", (string)Data(await client.PostJson("/api/project/EnterNextStage", new { id = (long)id, sn = s.Sn })));
            Assert.Equal(s.Stage2, Db.Scalar<decimal>("SELECT IdStage FROM PR_Project WHERE Id = @id", new { id }));
            // The history of Stage1 keeps the values the project had while at that stage.
            var history = Data(await client.PostJson("/api/project/ProjectHistoryDetails", new { id, idStage = s.Stage1 }));
            Assert.Equal($"项目{s.Tag}|{s.Stage1}|汽车{s.Tag}|成员{s.Tag}|封面{s.Tag}", $"{history["projectName"]}|{(decimal)history["idStage"]}|{history["projectTypeName"]}|{history["channelSales"]}|{history["attaData"]["name"]}");
            Assert.Equal(new[] { "任务一", "任务二" }, history["progressChartList"].Select(x => (string)x["task"]));
            Assert.Equal(new[] { s.Contact1, s.Contact2 }, history["contactsList"].Select(x => (decimal)x["idContacts"]));
            // Stage2 has no history yet, since the project has only just entered it.
            Assert.Equal("该项目无此阶段记录！", (string)(await client.PostJson("/api/project/ProjectHistoryDetails", new { id, idStage = s.Stage2 }))["msg"]);
        }

        [Fact]
        public async Task J26_MobileProjectPermission()
        {
            var (client, _) = await SignIn("张三");
            // The person signed in as 张三 gets isCan true, and a person created without a name gets
            // false.
            Assert.True((bool)Data(await client.PostJson("/api/project/IsCanOperateProject"))["isCan"]);
            var (other, _) = await SignIn();
            Assert.False((bool)Data(await other.PostJson("/api/project/IsCanOperateProject"))["isCan"]);
        }

        private static async Task<(HttpClient C, (string PsnNum, decimal Id) Me, (string PsnNum, decimal Id) Manager, string Tag)> Staff()
        {
            string tag = Tag();
            var manager = People.Create("主管" + tag);
            var (client, me) = await SignIn("员工" + tag);
            // The manager is linked to the person by PsnNum in OR_PersonExtension; records that
            // copy the manager store his Id.
            Db.Execute("INSERT INTO OR_PersonExtension (UserId, ManagerUserid) VALUES (@me, @manager)", new { me = me.PsnNum, manager = manager.PsnNum });
            // Plan types 102 and 226 need fixed ids.
            EnId(102, "会议活动培训"); EnId(226, "费用申请");
            return (client, me, manager, tag);
        }

        /// <summary>
        /// The person's newest record, the one the latest AddSpecialPlan made.
        /// </summary>
        private static decimal Last(decimal person) => Db.Scalar<decimal>("SELECT MAX(Id) FROM WP_SpecialPlanRecord WHERE IdPerson = @person", new { person });

        [Fact]
        public async Task J27_CreateNonVisitRecordWithAttachmentsAndNotice()
        {
            var (client, me, manager, tag) = await Staff();
            var images = new List<decimal>();
            // Three uploads, one without an extension; each answers the new attachment id.
            foreach (var name in new[] { "a.jpg", "b.png", "readme" })
                images.Add((decimal)Data(await Form(client, "/api/SpecialPlanRecord/SpecialPlanUploadImg", new Dictionary<string, string>(), ("file", name, new byte[] { 1 }))));
            // A form with a field but no file is refused.
            Assert.Equal("没有识别到附件!", (string)(await Form(client, "/api/SpecialPlanRecord/SpecialPlanUploadImg", new Dictionary<string, string> { ["x"] = "1" }))["msg"]);

            decimal type = En("拜访客户" + tag);
            // filesidlist is the comma-joined list of the uploaded attachment ids.
            Assert.Equal("添加非拜访成功!", (string)Data(await Form(client, "/api/SpecialPlanRecord/AddSpecialPlan", new Dictionary<string, string>
            { ["IdPlanType"] = type.ToString(), ["plantitle"] = "标题" + tag, ["Memo"] = "备注", ["address"] = "会议室", ["filesidlist"] = string.Join(",", images) })));
            decimal id = Last(me.Id);
            // the record is submitted at once and its direct manager is copied
            Assert.Equal($"4|标题{tag}|,{manager.Id},", Db.Scalar<string>("SELECT CONCAT_WS('|', VisitState, plantitle, CcIdStr) FROM WP_SpecialPlanRecord WHERE Id = @id", new { id }));
            // Each attachment is linked to the record with Type 1.
            Assert.Equal(string.Join(",", images.Select(x => x + ":1")), Db.Scalar<string>("SELECT GROUP_CONCAT(CONCAT(ImageId, ':', Type) ORDER BY ImageId) FROM REF_Specialplanrecord_Img WHERE SpecialplanrecordId = @id", new { id }));

            // Type 102 without files stays in state 1 with no one copied.
            Data(await Form(client, "/api/SpecialPlanRecord/AddSpecialPlan", new Dictionary<string, string> { ["IdPlanType"] = "102" }));
            Assert.Equal("1|", Db.Scalar<string>("SELECT CONCAT(VisitState, '|', IFNULL(CcIdStr, '')) FROM WP_SpecialPlanRecord WHERE Id = @id", new { id = Last(me.Id) }));
            decimal supplier = Customer("供应商" + tag);
            // Type 226 with a supplier, an amount and a duration text.
            Data(await Form(client, "/api/SpecialPlanRecord/AddSpecialPlan", new Dictionary<string, string> { ["IdPlanType"] = "226", ["SupplierSelect"] = supplier.ToString(), ["IntendedAmount"] = "88.5", ["IntentionTime"] = "2小时" }));
            // without attachments the direct manager is copied too
            Assert.Equal($",{manager.Id},", Db.Scalar<string>("SELECT CcIdStr FROM WP_SpecialPlanRecord WHERE Id = @id", new { id = Last(me.Id) }));
            var detail = Data(await client.GetJson("/api/SpecialPlanRecord/GetSpecialPlanDetail?specialid=" + Last(me.Id)));
            // terminalSelect is empty, and the amount keeps its decimal 88.5.
            Assert.Equal($"{Db.Scalar<string>("SELECT Name FROM BA_SysEnType WHERE Id = 226")}|供应商{tag}||88.5|2小时", $"{detail["plantype"]}|{detail["supplierSelect"]}|{detail["terminalSelect"]}|{(decimal)detail["intendedAmount"]}|{detail["intentionTime"]}");
        }

        /// <summary>The record's state|check-in place|check-out place|copied people|memo|title|its files' kinds, leaving out what is empty.</summary>
        private static string Record(string id) => Db.Scalar<string>("SELECT CONCAT_WS('|', VisitState, inaddress, outaddress, CcIdStr, Memo, plantitle, " +
            "(SELECT GROUP_CONCAT(Type ORDER BY Id) FROM REF_Specialplanrecord_Img WHERE SpecialplanrecordId = @id)) FROM WP_SpecialPlanRecord WHERE Id = @id", new { id });

        /// <summary>A meeting (plan type 102) of the person in that state, planned now; returns its id.</summary>
        private static string Meeting(decimal person, int state) =>
            Db.Insert("INSERT INTO WP_SpecialPlanRecord (IdPerson, IdPlanType, VisitState, PlanDate) VALUES (@person, 102, @state, @date)", new { person, state, date = DateTime.Now.ToString("yyyy-MM-dd HH:mm") }).ToString();

        [Fact]
        public async Task J28_MeetingCheckInAndCheckOut()
        {
            var (client, me, _, _) = await Staff();
            // A meeting in state 1, before check-in.
            string id = Meeting(me.Id, 1);
            var (other, _) = await SignIn();
            // Another person's check-in is refused and stores nothing.
            Assert.Equal("无权操作他人的非拜访!", (string)(await Form(other, "/api/SpecialPlanRecord/SignInSpecialPlan", new Dictionary<string, string> { ["specialid"] = id, ["address"] = "别处" }, ("file", "x.jpg", new byte[] { 88 })))["msg"]);
            Assert.Equal("签入非拜访", (string)Data(await Form(client, "/api/SpecialPlanRecord/SignInSpecialPlan", new Dictionary<string, string> { ["specialid"] = id, ["address"] = "会场" }, ("file", "in.jpg", new byte[] { 73 }))));
            // Check-in sets state 2, stores the address as inaddress, and links the photo as Type
            // 2.
            Assert.Equal("2|会场|2", Record(id));
            Assert.Equal("签出非拜访", (string)Data(await Form(client, "/api/SpecialPlanRecord/SignOutSpecialPlan", new Dictionary<string, string> { ["specialid"] = id, ["address"] = "场外" }, ("file", "out.jpg", new byte[] { 79 }))));
            // Check-out sets state 3, stores outaddress, and adds its photo as Type 3.
            Assert.Equal("3|会场|场外|2,3", Record(id));
        }

        [Fact]
        public async Task J29_SubmitNonVisitRecord()
        {
            var (client, me, manager, tag) = await Staff();
            // A meeting in state 3, after check-out.
            string id = Meeting(me.Id, 3);
            // Submitting stores the memo and title and links both files as Type 1.
            Assert.Equal("提交非拜访成功!", (string)Data(await Form(client, "/api/SpecialPlanRecord/SubmitSpecialPlan", new Dictionary<string, string> { ["specialid"] = id, ["Memo"] = "总结", ["plantitle"] = "培训" + tag },
                ("files", "s1.txt", new byte[] { 49 }), ("files", "s2.txt", new byte[] { 50 }))));
            // submitted, with its direct manager copied
            Assert.Equal($"4|,{manager.Id},|总结|培训{tag}|1,1", Record(id));
            // someone else may not submit it
            var (other, _) = await SignIn();
            Assert.Equal("无权操作他人的非拜访!", (string)(await Form(other, "/api/SpecialPlanRecord/SubmitSpecialPlan", new Dictionary<string, string> { ["specialid"] = id, ["Memo"] = "他人" }))["msg"]);
            // The refused submit leaves the record exactly as it was.
            Assert.Equal($"4|,{manager.Id},|总结|培训{tag}|1,1", Record(id));
            // submitted again the same day, the earlier files keep their contents
            Data(await Form(client, "/api/SpecialPlanRecord/SubmitSpecialPlan", new Dictionary<string, string> { ["specialid"] = id, ["Memo"] = "总结" }, ("files", "s1.txt", new byte[] { 51 })));
            // The linked files' contents, in attachment order, must concatenate to "123": the
            // resubmitted s1.txt got a file of its own rather than overwriting the first.
            Assert.Equal("123", string.Concat(Db.Scalar<string>("SELECT GROUP_CONCAT(a.FilePath ORDER BY a.Id) FROM BA_Attachment a JOIN REF_Specialplanrecord_Img r ON r.ImageId = a.Id WHERE r.SpecialplanrecordId = @id", new { id })
                .Split(',').Select(path => File.ReadAllText(AppContext.BaseDirectory + path))));
        }

        [Fact]
        public async Task J30_ViewNonVisitRecordAndDownloadItsFiles()
        {
            var (client, me, _, tag) = await Staff();
            string id = Meeting(me.Id, 4);
            Db.Execute("UPDATE WP_SpecialPlanRecord SET plantitle = @title, inaddress = '会场', outaddress = '场外' WHERE Id = @id", new { title = "培训" + tag, id });
            Directory.CreateDirectory(AppContext.BaseDirectory + "UploadFiles/NoDayVisit");
            // Files of types 2, 3 and 1 with one-character contents, linked in that order.
            foreach (var (type, text) in new[] { (2, "I"), (3, "O"), (1, "1") })
            {
                string path = $"/UploadFiles/NoDayVisit/{tag}_{type}.txt";
                File.WriteAllText(AppContext.BaseDirectory + path, text);
                long file = Db.Insert("INSERT INTO BA_Attachment (CodeBusinessType, FilePath) VALUES ('NoDayVisit_atta', @path)", new { path });
                Db.Execute("INSERT INTO REF_Specialplanrecord_Img (ImageId, SpecialplanrecordId, Type) VALUES (@file, @id, @type)", new { file, id, type });
            }

            var detail = Data(await client.GetJson("/api/SpecialPlanRecord/GetSpecialPlanDetail?specialid=" + id));
            Assert.Equal($"员工{tag}|{Db.Scalar<string>("SELECT Name FROM BA_SysEnType WHERE Id = 102")}|培训{tag}|会场|场外", string.Join("|", new[] { "person", "plantype", "title", "inaddress", "outaddress" }.Select(k => (string)detail[k])));
            // Files keep their link order, and each URL carries ?IdAttachment=.
            Assert.Equal(new[] { 2, 3, 1 }, detail["files"].Select(x => (int)x["type"]));
            Assert.All(detail["files"], x => Assert.Contains("?IdAttachment=", (string)x["url"]));

            var admin = await Hosts.TorsaNex.SignIn(People.Admin(People.Create()).PsnNum);
            var filter = new { plantype = new[] { 102 }, submitperson = "员工" + tag, starttime = "2000-01-01", endtime = "2100-01-01" };
            // The administrator's batch download over all dates returns the three files.
            Assert.Equal(new[] { "1", "I", "O" }, (await Zip(await admin.Post("/api/SpecialPlanRecord/BatchListDownload", filter))).OrderBy(x => x));
            // someone without a data permission on non-visit records gets an empty archive
            Assert.Empty(await Zip(await client.Post("/api/SpecialPlanRecord/BatchListDownload", filter)));
        }

        /// <summary>New BA_SysEnType rows of these names under the named parent.</summary>
        private static decimal[] Children(string parent, params string[] names) => names.Select(name => En(name, null, En(parent))).ToArray();

        [Fact]
        public async Task J31_ListVehicles()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            var driver = People.Create("司机" + tag);
            // Plate and engine types are children of 牌照类型 and 发动机标准.
            decimal[] plates = Children("牌照类型", "蓝牌" + tag, "黄牌" + tag), engines = Children("发动机标准", "国五" + tag, "国六" + tag);
            // The first vehicle is a minute older and in use (State 1); the second is new and
            // closed (0).
            Db.Execute("INSERT INTO SFA_Vehicle (VehicleNumber, LicensePlateTypeId, EngineStandardId, DriverId, Location, State, CreateTime) VALUES (@older, @blue, @e5, @Id, '上海', 1, @earlier), (@newer, @yellow, @e6, @Id, '苏州', 0, NOW())",
                new { older = tag + "1", newer = tag + "2", blue = plates[0], yellow = plates[1], e5 = engines[0], e6 = engines[1], driver.Id, earlier = DateTime.Now.AddMinutes(-1) });

            var page = Data(await client.PostJson("/api/Vehicle/GetVehicleList", new { VehicleNumber = tag, driver = "司机" + tag, pageIndex = 1, pageSize = 10 }));
            // Newest first: State 0 reads 关闭 and State 1 reads 正常.
            Assert.Equal(new[] { $"{tag}2|黄牌{tag}|国六{tag}|苏州|关闭", $"{tag}1|蓝牌{tag}|国五{tag}|上海|正常" },
                page["dataList"].Select(x => $"{x["vehicleNumber"]}|{x["licensePlateType"]}|{x["engineStandard"]}|{x["location"]}|{x["state"]}"));
            // Without the driver filter, page 2 of size 1 is the older vehicle.
            var last = Data(await client.PostJson("/api/Vehicle/GetVehicleList", new { VehicleNumber = tag, pageIndex = 2, pageSize = 1 }));
            Assert.Equal($"2|{tag}1", $"{last["pageCount"]}|{last["dataList"].Single()["vehicleNumber"]}");
        }

        [Fact]
        public async Task J32_VehicleFormDropdowns()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            var driver = People.Create();
            // The driver's OfficeSpace is the work city answered for his Id.
            Db.Execute("INSERT INTO OR_PersonExtension (UserId, OfficeSpace) VALUES (@PsnNum, '上海')", new { driver.PsnNum });
            decimal[] plates = Children("牌照类型", "蓝牌" + tag, "黄牌" + tag), engines = Children("发动机标准", "国五" + tag, "国六" + tag);

            // Each list holds this test's two children in the order they were made.
            Assert.Equal(plates, Data(await client.PostJson("/api/Vehicle/LicensePlateTypeList")).Where(x => ((string)x["name"]).EndsWith(tag)).Select(x => (decimal)x["id"]));
            Assert.Equal(engines, Data(await client.PostJson("/api/Vehicle/EngineStandardList")).Where(x => ((string)x["name"]).EndsWith(tag)).Select(x => (decimal)x["id"]));
            Assert.Equal("上海", (string)Data(await client.PostJson("/api/Vehicle/GetPersonWorkCity", new { id = driver.Id })));
        }

        [Fact]
        public async Task J33_MaintainVehicle()
        {
            string tag = Tag();
            var (client, _) = await SignIn();
            var driver = People.Create("司机" + tag);
            // The plate and engine ids are stored as given.
            Assert.Equal("提交成功！", (string)Data(await client.PostJson("/api/Vehicle/AddVehicle", new { vehicleNumber = tag, licensePlateTypeId = 11, insuranceDate = "2026-05-01", engineStandardId = 21, vehicleType = "轿车", driverId = driver.Id, vehicleResidence = "上海" })));
            decimal id = Db.Scalar<decimal>("SELECT Id FROM SFA_Vehicle WHERE VehicleNumber = @tag", new { tag });
            // the residence is the vehicle's first location, and a new vehicle is in use
            Assert.Equal($"11|21|轿车|{driver.Id}|上海|上海|1", Db.Scalar<string>("SELECT CONCAT_WS('|', LicensePlateTypeId, EngineStandardId, VehicleType, DriverId, VehicleResidence, Location, State) FROM SFA_Vehicle WHERE Id = @id", new { id }));

            // The update changes the number, both type ids, the vehicle type and the residence.
            Assert.Equal("提交成功！", (string)Data(await client.PostJson("/api/Vehicle/UpdateVehicle", new { id, vehicleNumber = tag + "改", licensePlateTypeId = 12, engineStandardId = 22, vehicleType = "SUV", driverId = driver.Id, vehicleResidence = "杭州" })));
            var details = Data(await client.PostJson("/api/Vehicle/VehicleDetails", new { id }));
            // driverName comes from the driver's person row.
            Assert.Equal($"{tag}改|12|22|SUV|杭州|司机{tag}", $"{details["vehicleNumber"]}|{(decimal)details["licensePlateTypeId"]}|{(decimal)details["engineStandardId"]}|{details["vehicleType"]}|{details["vehicleResidence"]}|{details["driverName"]}");
        }

        [Fact]
        public async Task J34_ToggleVehicle()
        {
            Assert.Equal(("修改成功", 0), await SetState("SFA_Vehicle", "/api/Vehicle/UpdateVehicleState", false));
            var (client, _) = await SignIn();
            // An unknown id is answered with success false.
            Assert.False((bool)(await client.PostJson("/api/Vehicle/UpdateVehicleState", new { Id = -1, state = false }))["success"]);
        }
    }
}
