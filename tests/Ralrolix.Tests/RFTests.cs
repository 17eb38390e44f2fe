/*
 * Tests the RF follow-up, funnel, order-check, sales-adviser, sales-map and sales-upload endpoints
 * through HTTP clients signed in to Hosts.RF. Each test seeds rows with Db, calls the endpoints,
 * then checks both the JSON answers and the tables afterwards. Customers and people are named
 * through U, which appends the instance's tag. Because xUnit builds a new instance for each test
 * case, two tests never meet each other's customers or people by name. Excel input is built in
 * memory with ClosedXML through Sheet and YearRow and posted by Upload; exports come back through
 * Workbook and are read row by row with Row.
 */
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static Ralrolix.Tests.Results;

namespace Ralrolix.Tests
{
    /// <summary>
    /// RF (follow-up reports, funnels, order check, sales advisers, sales map, sales order upload), over HTTP against ralrolix_test.
    /// </summary>
    public class RFTests
    {
        /// <summary>
        /// Suffix that U appends to names. It is drawn from People.NewCode with the prefix "F" once
        /// per instance, and xUnit constructs the class anew for every test case, so each test has
        /// its own.
        /// </summary>
        private readonly string tag = People.NewCode("F");

        /// <summary>
        /// Example: U("D") is "D" followed by this instance's tag. The same call can later find the
        /// customer code or person name that the test wrote, and no other test writes that exact
        /// name.
        /// </summary>
        private string U(string name) => name + tag;

        /// <summary>A dictionary row looked up by name and describe, made once and shared.</summary>
        private static decimal En(string name, string describe)
        {
            // Inserts the pair only when no row with that Name and Describe exists yet, so
            // repeated calls from any test reuse one row. IdParent is fixed at 1.
            Db.Execute("INSERT INTO BA_SysEnType (Name, `Describe`, IdParent) SELECT @name, @describe, 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM BA_SysEnType WHERE Name = @name AND `Describe` = @describe)", new { name, describe });
            // MIN(Id) picks the same row for every caller, even when two rows of the pair exist
            // because two tests inserted at once. The returned id is what this file stores as
            // CustomerTypeId or AreaId.
            return Db.Scalar<decimal>("SELECT MIN(Id) FROM BA_SysEnType WHERE Name = @name AND `Describe` = @describe", new { name, describe });
        }

        /// <summary>
        /// These are properties, not cached fields: every read of Fen or Jing runs both statements
        /// of En again and yields the same id. Fen goes with the _fen routes and Jing with the
        /// _jing routes in the tests below.
        /// </summary>
        private static decimal Fen => En("分销/直供", "客户类型");
        private static decimal Jing => En("渠道", "客户类型");

        /// <summary>
        /// Always inserts a new AC_SysRoles row and returns its id. Tests pass it as the business
        /// division (bu, buId), so each test's division holds only its own customers and its
        /// exports and funnels see only those.
        /// </summary>
        private static decimal Role(string name, string group = "事业部") => Db.Insert("INSERT INTO AC_SysRoles (Name, RoleGroup) VALUES (@name, @group)", new { name, group });

        /// <summary>
        /// Unlike Role, reuses the row with that Name and RoleGroup. J9 filters the board by the
        /// role name 五金 itself, which is the same for every run and so cannot carry a tag.
        /// </summary>
        private static decimal SharedRole(string name, string group)
        {
            Db.Execute("INSERT INTO AC_SysRoles (Name, RoleGroup) SELECT @name, @group FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM AC_SysRoles WHERE Name = @name AND RoleGroup = @group)", new { name, group });
            return Db.Scalar<decimal>("SELECT MIN(Id) FROM AC_SysRoles WHERE Name = @name AND RoleGroup = @group", new { name, group });
        }

        private (string PsnNum, decimal Id) Person(string name, bool admin = false)
        {
            // Creates the person under the tagged name. When admin is true, it returns what
            // People.Admin gives back for that person in place of the plain one.
            var person = People.Create(U(name));
            return admin ? People.Admin(person) : person;
        }

        /// <summary>
        /// Customer code and company name are both U(code). distributor links a dealer to its
        /// distributor customer; area is an En row id, 0 when none is given.
        /// </summary>
        private decimal Customer(string code, decimal type, decimal bu, decimal? distributor = null, decimal area = 0) =>
            Db.Insert("INSERT INTO CUS_Customer (CusCode, CompanyName, CustomerTypeId, BusinessDivision, Distributor, AreaId) VALUES (@code, @name, @type, @bu, @distributor, @area)",
                new { code = U(code), name = U(code), type, bu, distributor, area });

        /// <summary>
        /// Seeds one month's plan (MonthPD), actual (MonthReality) and stock for a customer.
        /// yearMonth is written as given, in the "yyyy-MM" form the imports store, e.g. "2026-01".
        /// </summary>
        private static void Month(decimal customer, string yearMonth, decimal pd, decimal reality, decimal stock = 0) =>
            Db.Execute("INSERT INTO FU_MonthInput (IdCustomer, YearMonth, MonthPD, MonthReality, Stock, CreateTime) VALUES (@customer, @yearMonth, @pd, @reality, @stock, NOW())", new { customer, yearMonth, pd, reality, stock });

        /// <summary>A one-sheet workbook: the header row, then the rows.</summary>
        private static byte[] Sheet(string[] header, params string[][] rows)
        {
            // Disposed when the method returns, after SaveAs has already copied the workbook into
            // the stream.
            using var book = new XLWorkbook();
            var sheet = book.AddWorksheet("Sheet1");
            // Prepend puts the header first, so its index r is 0 and it lands on sheet row 1, with
            // the data rows on rows 2 onward. ClosedXML counts rows and columns from 1, hence the
            // +1 on both. Example: with YearHeader and one YearRow, A1 holds 客户编码 and A2 the
            // tagged customer code.
            foreach (var (row, r) in rows.Prepend(header).Select((row, r) => (row, r)))
                for (int c = 0; c < row.Length; c++)
                    sheet.Cell(r + 1, c + 1).Value = row[c];
            using var stream = new MemoryStream();
            book.SaveAs(stream);
            // MemoryStream.ToArray copies the whole buffer whatever position SaveAs left the
            // stream at, so no rewind is needed.
            return stream.ToArray();
        }

        /// <summary>
        /// Fifteen columns: code, name, year, then January to December, so month n sits in column n
        /// + 3.
        /// </summary>
        private static readonly string[] YearHeader = { "客户编码", "客户名称", "年份", "1月", "2月", "3月", "4月", "5月", "6月", "7月", "8月", "9月", "10月", "11月", "12月" };

        /// <summary>
        /// With twelve month values the row fills all fifteen YearHeader columns. An empty string
        /// leaves that month's cell blank, which the imports below are expected to store as 0.
        /// </summary>
        private string[] YearRow(string code, string year, params string[] months) => new[] { U(code), U(code), year }.Concat(months).ToArray();

        /// <summary>
        /// Posts the bytes as a multipart file in the field "file", named x.xlsx, to
        /// /api/FollowUp/{route}. It parses the answer through Hosts.Parse without checking the
        /// HTTP status, so callers can read msg of refused uploads too.
        /// </summary>
        private static async Task<JToken> Upload(HttpClient client, string route, byte[] content) =>
            Hosts.Parse(await (await client.PostFile("/api/FollowUp/" + route, "file", "x.xlsx", content)).Content.ReadAsStringAsync());

        private static async Task<XLWorkbook> Workbook(HttpClient client, string url)
        {
            var response = await client.GetAsync(url);
            // Fails the test as soon as the server answers with anything but a binary download,
            // such as a JSON error, before ClosedXML tries to open the bytes.
            Assert.Equal("application/octet-stream", response.Content.Headers.ContentType?.MediaType);
            // The caller owns the returned workbook and disposes it, as the using statements in J3
            // and J5 do.
            return new XLWorkbook(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
        }

        /// <summary>The cells of the sheet's row whose column 3 (or 4) is the given type, after the row naming the customer.</summary>
        private static string[] Row(IXLWorksheet sheet, string customer, string type, int typeColumn)
        {
            // First used row in which any cell equals the customer's name or label. The search for
            // the type row starts here because the same type labels (PD, 完成率, 增长率) recur for every
            // customer on the sheet.
            int start = sheet.RowsUsed().First(r => r.Cells().Any(c => c.GetString() == customer)).RowNumber();
            // First used row at or below that start whose typeColumn cell holds the label.
            // RowsUsed runs top-down, so this is the customer's own row when it has that label.
            // First throws when nothing matches, which fails the test.
            var row = sheet.RowsUsed().First(r => r.RowNumber() >= start && r.Cell(typeColumn).GetString() == type);
            // Columns 1 to 22 as text, indexed from 0, so index 5 is column 6. Example: Row(sheet,
            // U("J"), "完成率", 4)[5] is column 6 of J's 完成率 row, whose label is in column 4.
            return Enumerable.Range(1, 22).Select(c => row.Cell(c).GetString()).ToArray();
        }

        /// <summary>
        /// An annual plan for a 分销/直供 customer. The blank February must be stored as 0 and
        /// September's 9.5 kept as a decimal. Year, customer type and the creator's name come from
        /// the sheet and the signed-in person, and one log row of Type 1 is written.
        /// </summary>
        [Fact]
        public async Task J1_AnnualPlanImport()
        {
            var person = Person("计划员");
            var client = await Hosts.RF.SignIn(person.PsnNum);
            decimal distributor = Customer("D", Fen, Role(U("BU")));

            // Month values equal their month number except for the blank February and 9.5 in
            // September, so a value filed in the wrong column would show up in the asserts.
            Data(await Upload(client, "InputYearMonthPD_fen", Sheet(YearHeader, YearRow("D", "2026", "1", "", "3", "4", "5", "6", "7", "8", "9.5", "10", "11", "12"))));

            Assert.Equal(0m, Db.Scalar<decimal>("SELECT FebPD FROM FU_YearStartPD WHERE IdCustomer = @distributor", new { distributor }));
            Assert.Equal(9.5m, Db.Scalar<decimal>("SELECT SeptPD FROM FU_YearStartPD WHERE IdCustomer = @distributor AND Year = 2026 AND CustomerTypeId = @Fen AND Creater = @name", new { distributor, Fen, name = U("计划员") }));
            Assert.Equal(1, Db.Scalar<int>("SELECT Type FROM FU_YearStartPDLog WHERE IdCreater = @Id", new { person.Id }));
        }

        [Fact]
        public async Task J2_LastYearActualsImport_FilesTheRowsYear()
        {
            var client = await Hosts.RF.SignIn(Person("录入员").PsnNum);
            decimal dealer = Customer("J", Jing, Role(U("BU")));

            // Last year's actuals go to FU_MonthInput, one row per month of the sheet's year
            // (2024), not of the current year. The blank February is stored as an actual of 0.
            Data(await Upload(client, "InputLastYearMonthPD_jing", Sheet(YearHeader, YearRow("J", "2024", "1", "", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12"))));

            Assert.Equal(12, Db.Scalar<int>("SELECT COUNT(*) FROM FU_MonthInput WHERE IdCustomer = @dealer AND YearMonth LIKE '2024-%'", new { dealer }));
            Assert.Equal(9m, Db.Scalar<decimal>("SELECT MonthReality FROM FU_MonthInput WHERE IdCustomer = @dealer AND YearMonth = '2024-09'", new { dealer }));
            Assert.Equal(0m, Db.Scalar<decimal>("SELECT MonthReality FROM FU_MonthInput WHERE IdCustomer = @dealer AND YearMonth = '2024-02'", new { dealer }));
        }

        /// <summary>
        /// Runs once as a distributor (type "1", _fen, stock 15) and once as a dealer (type "2",
        /// _jing, stock 0). For the dealer the 库存 cell is left untouched, and the stored Stock must
        /// then be 0.
        /// </summary>
        [Theory]
        [InlineData("1", "InputMonthPD_fen", 15)]
        [InlineData("2", "InputMonthPD_jing", 0)]
        public async Task J3_MonthTemplateDownloadThenImport(string type, string route, int stock)
        {
            var person = Person("跟进员");
            var client = await Hosts.RF.SignIn(person.PsnNum);
            decimal bu = Role(U("BU")), distributor = Customer("D", type == "1" ? Fen : Jing, bu);
            // March plans for two years: the template must show 2026's 120, from the year of the
            // requested month, not 2025's 80.
            Db.Execute("INSERT INTO FU_YearStartPD (IdCustomer, Year, MarPD) VALUES (@distributor, 2025, 80), (@distributor, 2026, 120)", new { distributor });

            using var book = await Workbook(client, $"/api/FollowUp/ExportMonthInputTemplate?month=2026-03&buId={bu}&type={type}");
            var sheet = book.Worksheet(1);
            // Row 2 is the first data row: 序号 1, code, name, the month, and the plan formatted
            // with four decimals.
            Assert.Equal(new[] { "1", U("D"), U("D"), "2026-03", "120.0000" }, Enumerable.Range(1, 5).Select(c => sheet.Cell(2, c).GetString()));
            // Columns are found by their header text, so the test does not depend on where the
            // template places 实际, 库存, 问题 and 用户ID.
            var column = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString(), c => c.Address.ColumnNumber);
            sheet.Cell(2, column["实际"]).Value = "100";
            if (stock != 0) sheet.Cell(2, column["库存"]).Value = stock.ToString();
            sheet.Cell(2, column["问题"]).Value = "缺货";
            // 用户ID takes the person's PsnNum; the stored IdPerson must be that person's Id.
            sheet.Cell(2, column["用户ID"]).Value = person.PsnNum;
            using var filled = new MemoryStream();
            // The edited template is saved and uploaded whole, header and prefilled cells
            // included.
            book.SaveAs(filled);

            Data(await Upload(client, route, filled.ToArray()));
            Assert.Equal(100m, Db.Scalar<decimal>("SELECT MonthReality FROM FU_MonthInput WHERE IdCustomer = @distributor AND YearMonth = '2026-03' AND Stock = @stock AND Question = '缺货' AND IdPerson = @Id", new { distributor, stock, person.Id }));
            // The log row's Type equals the template type that was requested, 1 or 2.
            Assert.Equal(int.Parse(type), Db.Scalar<int>("SELECT Type FROM FU_MonthInputLog WHERE IdCreater = @Id", new { person.Id }));
        }

        [Fact]
        public async Task J3_DealerMonthImport_TakesABlankPdAndAnUnknownPerson()
        {
            var client = await Hosts.RF.SignIn(Person("跟进员").PsnNum);
            decimal dealer = Customer("J", Jing, Role(U("BU")));
            // Header written by hand with the dealer template's eleven columns. The row leaves
            // 月度PD blank and names a user who does not exist, yet the import must still store the
            // actual, with MonthPD 0 and IdPerson 0.
            var header = new[] { "序号", "经销商编码", "经销商名称", "月份", "月度PD", "实际", "问题", "对策", "预计完成时间", "用户ID", "责任人" };

            Data(await Upload(client, "InputMonthPD_jing", Sheet(header, new[] { "1", U("J"), U("J"), "2026-03", "", "100", "", "", "", U("无此人"), "" })));
            Assert.Equal(100m, Db.Scalar<decimal>("SELECT MonthReality FROM FU_MonthInput WHERE IdCustomer = @dealer AND YearMonth = '2026-03' AND MonthPD = 0 AND IdPerson = 0", new { dealer }));
        }

        [Fact]
        public async Task J4_ImportHistoryLists()
        {
            var client = await Hosts.RF.SignIn(Person("甲").PsnNum);
            // Now is cut to the whole minute, so the CreateTime stored equals what the year list
            // prints at minute precision.
            var now = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:00"));
            Db.Execute("INSERT INTO FU_YearStartPDLog (Creater, CreateTime, Type) VALUES (@name, @now, 1)", new { name = U("年初"), now });
            Db.Execute("INSERT INTO FU_MonthInputLog (Creater, CreateTime, Type) VALUES (@name, @now, 2)", new { name = U("月度"), now });

            // pageSize 100000 keeps the seeded log row on the first page whatever else the table
            // holds. The year list prints createTime as yyyy-MM-dd HH:mm, and the month list
            // prints fillDate as yyyy-MM.
            var years = Data(await client.PostJson("/api/FollowUp/YearBeginList", new { year = now.ToString("yyyy"), pageIndex = 1, pageSize = 100000 }));
            Assert.Equal(now.ToString("yyyy-MM-dd HH:mm"), (string)years["dataList"].Single(x => (string)x["creater"] == U("年初"))["createTime"]);
            var months = Data(await client.PostJson("/api/FollowUp/MonthBeginList", new { searchDate = now.ToString("yyyy-MM-01"), pageIndex = 1, pageSize = 100000 }));
            Assert.Equal(now.ToString("yyyy-MM"), (string)months["dataList"].Single(x => (string)x["creater"] == U("月度"))["fillDate"]);
        }

        [Fact]
        public async Task J5_FollowUpExports_ByDistributorAreaAndNational()
        {
            var client = await Hosts.RF.SignIn(Person("跟进员").PsnNum);
            decimal bu = Role(U("BU")), east = En("东区", "区域");
            // D is a distributor in area 东区; J and K are dealers of D in the same division and
            // area. K gets no plan and no months, so its PD reads 0 and its 增长率 "/".
            decimal distributor = Customer("D", Fen, bu, null, east), dealer = Customer("J", Jing, bu, distributor, east);
            Customer("K", Jing, bu, distributor, east);
            Db.Execute("INSERT INTO FU_YearStartPD (IdCustomer, Year, JanPD) VALUES (@dealer, 2025, 90)", new { dealer });
            // J's 2026 plan is 50 a month with December 0; only January matters for the query
            // below.
            Db.Execute("INSERT INTO FU_YearStartPD (IdCustomer, Year, JanPD, FebPD, MarPD, AprPD, MayPD, JunPD, JulPD, AugPD, SeptPD, OctPD, NovPD, DecPD) VALUES (@dealer, 2026, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 0)", new { dealer });
            // Each customer's actual a year earlier is half of this January's: D has 90 against 45
            // and J has 45 against 22.5, so growth reads 100%. Completion is 90 of 100 for D and
            // 45 of 50 for J, both 90.0%.
            foreach (var (customer, pd, reality) in new[] { (distributor, 100m, 90m), (dealer, 50m, 45m) })
            {
                Month(customer, "2026-01", pd, reality, 10);
                Month(customer, "2025-01", 0, reality / 2);
            }
            string query = $"?year=2026&month=1&buId={bu}";
            // A client without a sign-in gets status 401 from each of the three exports instead of
            // a file.
            foreach (var route in new[] { "ExportFollowUpForm_fen", "ExportFollowUpFormByArea", "ExportFollowUpFormNational" })
                Assert.Equal(401, (int)(await Hosts.RF.CreateClient().GetAsync("/api/FollowUp/" + route + query)).StatusCode);

            // The distributor export has one sheet per distributor, named after its company name,
            // and titled with the year, month and division name.
            using (var book = await Workbook(client, "/api/FollowUp/ExportFollowUpForm_fen" + query))
            {
                var sheet = book.Worksheet(U("D"));
                Assert.Equal("2026年1月" + U("BU") + "分销商跟进表", sheet.Cell(1, 1).GetString());
                Assert.Equal("90.0%", Row(sheet, U("J"), "完成率", 4)[5]);
                Assert.Equal(new[] { "0", "/" }, new[] { Row(sheet, U("K"), "PD", 4)[5], Row(sheet, U("K"), "增长率", 4)[5] });
                // The 总计 block: columns 6 and 7 of its 增长率 row must read 100% and "/". Column 17
                // of its 完成率 row reads "/".
                Assert.Equal(new[] { "100%", "/" }, Row(sheet, "总计", "增长率", 4).Skip(5).Take(2));
                Assert.Equal("/", Row(sheet, "总计", "完成率", 4)[16]);
            }
            using (var book = await Workbook(client, "/api/FollowUp/ExportFollowUpFormByArea" + query))
            {
                Assert.Equal("2026年1月东区分销商跟进表", book.Worksheet("东区").Cell(1, 1).GetString());
                // The area export has one sheet per area and its labels in column 3. D's 完成率 row
                // shows 90.0% in columns 4 and 5 and nothing in column 6.
                var row = Row(book.Worksheet("东区"), U("D"), "完成率", 3);
                Assert.Equal(new[] { "90.0%", "90.0%", "" }, new[] { row[3], row[4], row[5] });
                // Column 5 of D's 实际（出货） row is 45.0000, the same figure as J's January actual.
                Assert.Equal("45.0000", Row(book.Worksheet("东区"), U("D"), "实际（出货）", 3)[4]);
            }
            using (var book = await Workbook(client, "/api/FollowUp/ExportFollowUpFormNational" + query))
            {
                // The national export puts everything on its first sheet, and its title names
                // neither a division nor an area; D's 增长率 in column 5 is 100%.
                Assert.Equal("2026年1月分销商跟进表", book.Worksheet(1).Cell(1, 1).GetString());
                Assert.Equal("100%", Row(book.Worksheet(1), U("D"), "增长率", 3)[4]);
            }
        }

        [Fact]
        public async Task J5_HTFollowUpExport_ShowsASlashForAGroupWithoutBase()
        {
            var client = await Hosts.RF.SignIn(Person("跟进员").PsnNum);
            // The division is found by the fixed name 'HT' and created only when missing, so one
            // row serves every run. The three 业务分类HT types are made the same way through En.
            Db.Execute("INSERT INTO AC_SysRoles (Name, BuName, BelongBU, OrgId, RoleGroup, Code) SELECT 'HT', 'HT', 'HT', 'HT', '销售业务', 'HT' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM AC_SysRoles WHERE Name = 'HT')");
            decimal ht = Db.Scalar<decimal>("SELECT MIN(Id) FROM AC_SysRoles WHERE Name = 'HT'");
            foreach (var name in new[] { "设备商", "其他汽保", "核心" })
                En(name, "业务分类HT");
            // H has no plans and no actuals, so its group totals have no base to divide by and
            // must show "/" instead of a figure.
            Customer("H", Fen, ht);

            using var book = await Workbook(client, $"/api/FollowUp/ExportFollowUpForm_fen?year=2026&month=1&buId={ht}");
            var sheet = book.Worksheet(U("H"));
            Assert.Equal(new[] { "/", "/" }, new[] { Row(sheet, "五金合计", "完成率", 4)[5], Row(sheet, "核心合计", "增长率", 4)[6] });
        }

        [Fact]
        public async Task J6_Funnels_CountCumulativelyFromTheLastStage()
        {
            var client = await Hosts.RF.SignIn(Person("甲").PsnNum);
            decimal bu = Role(U("BU")), project = En("项目", "客户类型");
            // Two stages of the 渠道 type with Sn 901 and 902, and one of the 项目 type with Sn 903.
            // Below, A stands at the earlier stage and B at the later.
            decimal first = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn) VALUES (@Jing, @name, 901)", new { Jing, name = U("初访") });
            decimal last = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn) VALUES (@Jing, @name, 902)", new { Jing, name = U("成交") });
            decimal stage = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn) VALUES (@project, @name, 903)", new { project, name = U("立项") });
            Db.Execute("UPDATE CUS_Customer SET FunnelStatus = @first WHERE Id = @id", new { first, id = Customer("A", Jing, bu) });
            Db.Execute("UPDATE CUS_Customer SET FunnelStatus = @last WHERE Id = @id", new { last, id = Customer("B", Jing, bu) });
            Db.Execute("INSERT INTO PR_Project (ProjectName, BuId, IdStage) VALUES (@name, @bu, @stage)", new { name = U("项目"), bu, stage });

            var funnel = Data(await client.PostJson("/api/Funnel/FunnelStateLists", new { buId = bu }));
            // Counts accumulate from the last stage backwards: 初访 counts A and B, because B has
            // passed it, giving 2; 成交 counts only B, giving 1.
            Assert.Equal(new[] { 2, 1 }, new[] { U("初访"), U("成交") }.Select(n => (int)funnel.Single(x => (string)x["visitResult"] == n)["customerNum"]));
            // The project funnel counts the division's PR_Project rows by stage: one at 立项.
            Assert.Equal(1, (int)Data(await client.PostJson("/api/Funnel/ProjectAccessFunnelList", new { buId = bu })).Single(x => (string)x["visitResult"] == U("立项"))["customerNum"]);
            // buId 0 is refused with a message in place of a list.
            Assert.Equal("请先选择事业部！", (string)(await client.PostJson("/api/Funnel/TerminalStateList", new { buId = 0 }))["msg"]);
        }

        [Fact]
        public async Task J7_OrderCheckReports()
        {
            var client = await Hosts.RF.SignIn(Person("甲").PsnNum);
            // Both lists must hold three rows on a first page of ten, from rows that this test
            // does not seed.
            Assert.Equal(3, Data(await client.PostJson("/api/OrderCheck/SalesPerformanceList", new { pageIndex = 1, pageSize = 10 }))["dataList"].Count());
            Assert.Equal(3, Data(await client.PostJson("/api/OrderCheck/OrderVerificationList", new { pageIndex = 1, pageSize = 10 }))["dataList"].Count());
        }

        [Fact]
        public async Task J8_SalesAdviserTeamConfiguration()
        {
            var adviser = Person("顾问");
            var client = await Hosts.RF.SignIn(adviser.PsnNum);
            var a = Person("甲");
            var b = Person("乙");

            // AddConfig makes a SalesManagerSet led by the adviser with member a. Its Id is then
            // read back from the table by SalesAdviser.
            Data(await client.PostJson("/api/SalesAgent/AddConfig", new { salesadviser = adviser.Id, member = new[] { a.Id } }));
            long set = Db.Scalar<long>("SELECT Id FROM SalesManagerSet WHERE SalesAdviser = @Id", new { adviser.Id });
            // UpdateConfig sets the members to a and b, and EndConfig takes a plain JSON array of
            // set ids.
            Data(await client.PostJson("/api/SalesAgent/UpdateConfig", new { salesadviser = adviser.Id, salessetid = set, member = new[] { a.Id, b.Id } }));
            Data(await client.PostJson("/api/SalesAgent/EndConfig", new[] { set }));

            var config = Data(await client.GetJson("/api/SalesAgent/SelectSingleConfig?setid=" + set));
            Assert.Equal(U("顾问"), (string)config["salesname"]);
            Assert.Equal(new[] { U("甲"), U("乙") }, config["member"].Select(m => (string)m["membername"]));
            // After EndConfig the set still exists and SelectSingleConfig still returns its
            // adviser and both members, but its Enable flag is false.
            Assert.False(Db.Scalar<bool>("SELECT Enable FROM SalesManagerSet WHERE Id = @set", new { set }));
        }

        [Fact]
        public async Task J9_SalesMapRepStatusBoard()
        {
            var admin = Person("管理", true);
            var client = await Hosts.RF.SignIn(admin.PsnNum);
            var visiting = Person("拜访");
            var onLeave = Person("请假");
            // Both people get the shared 五金 role of the 销售地图用 group, and the board lists them
            // under that role name.
            decimal hardware = SharedRole("五金", "销售地图用");
            People.Grant(visiting.PsnNum, hardware);
            People.Grant(onLeave.PsnNum, hardware);
            var now = DateTime.Now;
            // A visit with an InTime half an hour ago and no OutTime, and a leave from yesterday
            // to tomorrow, so now falls inside both.
            Db.Execute("INSERT INTO DV_DayVisitRecord (IdCreater, CreateTime, InTime) VALUES (@Id, @now, @inTime)", new { visiting.Id, now, inTime = now.AddMinutes(-30) });
            Db.Execute("INSERT INTO WP_LeaveRecord (IdPerson, StartTime, EndTime) VALUES (@Id, @start, @end)", new { onLeave.Id, start = now.AddDays(-1), end = now.AddDays(1) });

            // The answer groups people by role. Only the 五金 entries are flattened, since people of
            // other roles from other tests may also be listed.
            var people = Data(await client.PostJson("/api/SalesAgent/GetSalesAgentInfo", new { state = new[] { "拜访中", "请假中" } }))["inforesult"]
                .Where(x => (string)x["rolename"] == "五金").SelectMany(x => x["personinfo"]);
            Assert.Equal("拜访中", (string)people.Single(p => (string)p["personcode"] == visiting.PsnNum)["personstate"]);
            Assert.Equal("请假中", (string)people.Single(p => (string)p["personcode"] == onLeave.PsnNum)["personstate"]);
            Assert.Contains("五金", Data(await client.PostJson("/api/SalesMap/GetNewBuList")).Select(x => (string)x["name"]));
        }

        [Fact]
        public async Task J10_SalesOrderUploadAttachmentsAndZip()
        {
            var adviser = Person("顾问", true);
            var client = await Hosts.RF.SignIn(adviser.PsnNum);
            var sales = Person("销售");
            // The adviser is an administrator. The order of 88.5 names sales as its sales person,
            // and the answer is the new order's id.
            long order = (long)Data(await client.PostJson("/api/SalesUpload/AddSalesUpload", new { ordermoney = 88.5m, refsalesmangerpersonid = sales.Id, time = "2026-03-05" }));

            var fields = new Dictionary<string, string> { ["SalesName"] = U("销售"), ["OrderUploadid"] = order.ToString(), ["Time"] = "2026-03-05" };
            // Two uploads with the same file name to one order. The stored names must end in
            // -1.txt and -2.txt, which the zip check reads from the last six characters.
            foreach (var _ in new[] { 1, 2 })
                Data(Hosts.Parse(await (await client.PostFile("/api/SalesUpload/UpLoadSalesFile", "picFile", "单据.txt", Encoding.UTF8.GetBytes("订单"), fields)).Content.ReadAsStringAsync()));
            var single = Data(await client.GetJson("/api/SalesUpload/SelectSingleSalesUpload?salesorderid=" + order));
            // The order's salesmanagersetid equals the adviser's person Id.
            Assert.Equal(adviser.Id, (decimal)single["salesmanagersetid"]);

            // The batch download takes the JSON body {"idlist":[id]} and answers a zip archive.
            var zip = await (await client.PostAsync("/api/SalesUpload/SalesFileBatchDownLoadSelected", new StringContent("{\"idlist\":[" + order + "]}", Encoding.UTF8, "application/json"))).Content.ReadAsByteArrayAsync();
            using (var archive = new ZipArchive(new MemoryStream(zip)))
                Assert.Equal(new[] { "-1.txt", "-2.txt" }, archive.Entries.Select(e => e.Name.Substring(e.Name.Length - 6)).OrderBy(n => n));

            // Lowest attachment of the order. SourceId is compared with the order id as text,
            // hence order.ToString().
            decimal attachment = Db.Scalar<decimal>("SELECT MIN(Id) FROM BA_Attachment WHERE SourceId = @order AND CodeBusinessType = 'SalesOrder'", new { order = order.ToString() });
            // the order's sales person zips it; someone else gets none of it, and edits, deletes and staff lists of others are refused
            var mine = await (await Hosts.RF.SignIn(sales.PsnNum)).PostAsync("/api/SalesUpload/SalesFileBatchDownLoadSelected", new StringContent("{\"idlist\":[" + order + "]}", Encoding.UTF8, "application/json"));
            using (var archive = new ZipArchive(await mine.Content.ReadAsStreamAsync()))
                Assert.Equal(2, archive.Entries.Count);
            var other = await Hosts.RF.SignIn(Person("外人").PsnNum);
            var theirs = await other.PostAsync("/api/SalesUpload/SalesFileBatchDownLoadSelected", new StringContent("{\"idlist\":[" + order + "]}", Encoding.UTF8, "application/json"));
            using (var archive = new ZipArchive(await theirs.Content.ReadAsStreamAsync()))
                Assert.Empty(archive.Entries);
            Assert.False((bool)(await other.PostJson("/api/SalesUpload/EditSalesUpload", new { Id = order, ordermoney = 1m, refsalesmangerpersonid = sales.Id, salesmanagersetid = adviser.Id }))["success"]);
            Assert.False((bool)(await other.GetJson("/api/SalesUpload/DeleteSalesUploadAttach?attachmentid=" + attachment))["success"]);
            Assert.False((bool)(await other.GetJson("/api/SalesUpload/GetSalesConfigPersonlist?personid=" + adviser.Id))["success"]);
            // The refused edit left the amount at 88.5.
            Assert.Equal(88.5m, Db.Scalar<decimal>("SELECT ordermoney FROM SU_OrderUpload WHERE Id = @order", new { order }));
            // The single download returns the uploaded file's content as it was sent.
            Assert.Equal("订单", await client.GetStringAsync("/api/SalesUpload/SalesFileSingleDownLoad?attachmentid=" + attachment));
            Data(await client.GetJson("/api/SalesUpload/DeleteSalesUploadAttach?attachmentid=" + attachment));
            // The adviser's delete removed exactly one of the two attachments.
            Assert.Equal(1, Db.Scalar<int>("SELECT COUNT(*) FROM BA_Attachment WHERE SourceId = @order AND CodeBusinessType = 'SalesOrder'", new { order = order.ToString() }));
        }

        [Fact]
        public async Task Import_WithAnEmptyFile_AsksForTheExcel()
        {
            var client = await Hosts.RF.SignIn(Person("甲").PsnNum);
            // An upload of zero bytes is answered with a message asking for an Excel file.
            var result = Hosts.Parse(await (await client.PostFile("/api/FollowUp/InputYearMonthPD_jing", "file", "x.xlsx", new byte[0])).Content.ReadAsStringAsync());
            Assert.Equal("请选择要导入的Excel文件", (string)result["msg"]);
        }

        [Fact]
        public async Task MonthImport_OfAnotherTemplate_IsRefused()
        {
            var client = await Hosts.RF.SignIn(Person("甲").PsnNum);
            // A sheet of only three header cells in another layout is refused with the template
            // message.
            var result = await Upload(client, "InputMonthPD_jing", Sheet(new[] { "序号", "编码", "分销商名称" }));
            Assert.Equal("导入模板错误，请使用页面导出的模板导入数据！", (string)result["msg"]);
        }

        [Fact]
        public async Task UnknownPerson_IsNoAdviser()
        {
            var client = Hosts.RF.CreateClient();
            // No person is ever created for this account.
            byte[] account = Encoding.UTF8.GetBytes(U("无此人"));
            // Builds the bearer token by hand, without Hosts.RF.SignIn: base64 of the account
            // bytes, a dot, then HHAuthIdentityAttribute.Signature over the same bytes.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Convert.ToBase64String(account) + "." + Ralrolix.AppBase.Filters.HHAuthIdentityAttribute.Signature(account));
            Assert.False((bool)Data(await client.PostJson("/api/SalesUpload/CanBeAdd")));
            // Both answers pass through Data: false for CanBeAdd, and a message instead of a staff
            // list.
            Assert.Equal("当前登陆人尚未配置顾问管理人员!", (string)Data(await client.GetJson("/api/SalesUpload/GetSalesConfigPersonlist")));
        }
    }
}
