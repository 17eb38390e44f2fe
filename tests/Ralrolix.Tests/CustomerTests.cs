/*
 * Drives the customer API of the TorsaNex host over HTTP. xUnit builds a new instance for each
 * test, so every test gets its own tag, which U appends to the names it builds; that keeps one
 * test's name searches from matching another's rows. Dictionary parents, business units and the
 * untagged customer types are made only once, by insert-if-missing helpers, and shared across
 * tests. Seed helpers write straight to the database. Sheet builds an in-memory workbook that
 * Upload posts as a file, and Form posts an object as multipart fields. Col and IdOf read the
 * stored customer back for the assertions.
 */
using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static Ralrolix.Tests.Results;

namespace Ralrolix.Tests
{
    /// <summary>
    /// TorsaNex customers (api/Customer): pickers, look-ups, pictures, creating/editing customers, the Excel imports
    /// and updates, the template download and the product-trial records, over HTTP against ralrolix_test.
    /// </summary>
    public class CustomerTests
    {
        private const string Url = "/api/Customer/";
        /// <summary>
        /// This is a fresh code for each test instance; U suffixes names with it.
        /// </summary>
        private readonly string tag = People.NewCode("C");

        private string U(string name) => name + tag;

        /// <summary>A dictionary row: a parent (no parent id) is shared and made once, a child is always new.</summary>
        private static decimal En(string name, string describe, decimal? parent = null)
        {
            // A row with no parent is inserted only when no row has the same name and describe.
            // MIN(Id) returns one stable id even if matching duplicates exist.
            if (parent == null)
            {
                Db.Execute("INSERT INTO BA_SysEnType (Name, `Describe`) SELECT @name, @describe FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM BA_SysEnType WHERE Name = @name AND `Describe` = @describe)", new { name, describe });
                return Db.Scalar<decimal>("SELECT MIN(Id) FROM BA_SysEnType WHERE Name = @name AND `Describe` = @describe", new { name, describe });
            }
            // A child row is always inserted anew and its new id is returned.
            return Db.Insert("INSERT INTO BA_SysEnType (Name, `Describe`, IdParent) VALUES (@name, @describe, @parent)", new { name, describe, parent });
        }

        /// <summary>
        /// A parent row uses its name as its describe too. Its children are created with that same
        /// text as their describe, as in En(U("民企"), "公司性质", Parent("公司性质")).
        /// </summary>
        private static decimal Parent(string name) => En(name, name);

        /// <summary>A business unit (role named HT / AE ...), made once.</summary>
        private static decimal Bu(string name, string buName)
        {
            // The BU role is created once per short name. Name, BelongBU and Code take the short
            // name, while BuName and OrgId take the second argument, as in Bu("AE", "AUTO").
            // Dictionary describes and the import's BU column use these names.
            Db.Execute("INSERT INTO AC_SysRoles (Name, BuName, BelongBU, OrgId, RoleGroup, Code) SELECT @name, @buName, @name, @buName, '销售业务', @name FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM AC_SysRoles WHERE Name = @name)", new { name, buName });
            return Db.Scalar<decimal>("SELECT MIN(Id) FROM AC_SysRoles WHERE Name = @name", new { name });
        }

        /// <summary>
        /// A plain role with a fresh code. J8 grants one named like the province, which lets the
        /// rep skip approval there.
        /// </summary>
        private static decimal Role(string name) => Db.Insert("INSERT INTO AC_SysRoles (Name, Code) VALUES (@name, @code)", new { name, code = People.NewCode("R") });

        /// <summary>A person with the ids the imports read (M_UserID, UserId, IdDingtalk, Number, IdentityID all derived from OR_Person.Id).</summary>
        private (string PsnNum, decimal Id) Person(string name, bool admin = false)
        {
            var person = People.Create(U(name));
            // Each import id is derived from the person's own Id with a fixed prefix, so a sheet
            // can refer to the person by "m" + Id. For Id 42, M_UserID is m42, UserId is 42,
            // Number is n42, IdentityID is i42, and IdDingtalk is d42.
            Db.Execute("UPDATE OR_Person SET BuId = 'HT', CodeDepartment = '1', M_UserID = CONCAT('m', Id), UserId = Id, IdDingtalk = CONCAT('d', Id), Number = CONCAT('n', Id), IdentityID = CONCAT('i', Id), IdUserActive = 0 WHERE Id = @Id", new { person.Id });
            return admin ? People.Admin(person) : person;
        }

        /// <summary>
        /// LevelType and AreaLevel both take level. IsProvInCity is 0 only at level 1, and Name
        /// also fills provName and cityName.
        /// </summary>
        private static decimal Area(string name, int level, decimal? parent, string code = null) =>
            Db.Insert("INSERT INTO BA_SysArea (Name, LevelType, AreaLevel, IsProvInCity, idSysArea, Code, provName, cityName) VALUES (@name, @level, @level, @prov, @parent, @code, @name, @name)",
                new { name, level, prov = level == 1 ? 0 : 1, parent, code });

        /// <summary>
        /// Status and ApprovalStatus 1 and Ps 0, plus fixed SAP code, open-account date and phone,
        /// give the look-up tests known values. A missing code is replaced by a fresh one.
        /// </summary>
        private static decimal Customer(string name, decimal typeId, decimal bu, decimal sales, string code = null) =>
            Db.Insert("INSERT INTO CUS_Customer (CusCode, CompanyName, CustomerTypeId, BusinessDivision, SalesRepresentativer, Status, ApprovalStatus, Ps, SAPCode, OpenAccountData, Tel, CreateTime) VALUES (@code, @name, @typeId, @bu, @sales, 1, 1, 0, 'SAP1', '2024-03-05', '020-1', NOW())",
                new { code = code ?? People.NewCode("K"), name, typeId, bu, sales });

        /// <summary>
        /// Reads one column of one customer, converted by Db.Scalar to T.
        /// </summary>
        private static T Col<T>(string column, decimal id) => Db.Scalar<T>($"SELECT {column} FROM CUS_Customer WHERE Id = @id", new { id });

        /// <summary>
        /// Finds a customer by code. The import tests write CusCode in sheet column 2 and look rows
        /// up by it.
        /// </summary>
        private static decimal IdOf(string code) => Db.Scalar<decimal>("SELECT Id FROM CUS_Customer WHERE CusCode = @code", new { code });

        /// <summary>A one-sheet workbook: a header row, then the rows, each cell given as (column, text).</summary>
        private static byte[] Sheet(params (int Col, string Text)[][] rows)
        {
            // Row 1 holds only a header in column 1. Row r+2 holds serial r+1 in column 1, and
            // each given cell goes to its column number, so (3, name) lands in column C; unlisted
            // cells stay blank.
            using var book = new XLWorkbook();
            var sheet = book.AddWorksheet("Sheet1");
            sheet.Cell(1, 1).Value = "序号";
            for (int r = 0; r < rows.Length; r++)
            {
                sheet.Cell(r + 2, 1).Value = (r + 1).ToString();
                foreach (var cell in rows[r])
                    sheet.Cell(r + 2, cell.Col).Value = cell.Text;
            }
            // Saves the workbook to memory and returns its bytes for the multipart upload.
            using var stream = new MemoryStream();
            book.SaveAs(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Posts the bytes as a file field named file with an .xlsx name, then parses the JSON
        /// reply.
        /// </summary>
        private static async Task<JToken> Upload(HttpClient client, string route, byte[] content) =>
            Hosts.Parse(await (await client.PostFile(Url + route, "file", "x.xlsx", content)).Content.ReadAsStringAsync());

        /// <summary>
        /// Each property of the object becomes one form field whose value is the token's text. A
        /// string such as the contacts JSON passes through without added quotes, and 2.5 becomes
        /// "2.5".
        /// </summary>
        private static async Task<JToken> Form(HttpClient client, string route, object fields) =>
            Hosts.Parse(await (await client.PostFile(Url + route, null, null, null,
                JObject.FromObject(fields).Properties().ToDictionary(p => p.Name, p => p.Value.ToString()))).Content.ReadAsStringAsync());

        [Fact]
        public async Task J1_RegionPickers()
        {
            // A place named 直辖县级 sits at level 2 between the province and the county. GetCity
            // returns the tagged city and the county under that place, not the place itself.
            var client = await Hosts.TorsaNex.SignIn(Person("甲").PsnNum);
            decimal province = Area(U("省"), 1, null), city = Area(U("市"), 2, province), direct = Area("直辖县级", 2, province);
            Area(U("县"), 3, direct);
            decimal district = Area(U("区"), 3, city);

            // GetCityToProvince takes an array of province ids and gives the same result as
            // GetCity for one province.
            Assert.Contains(U("省"), Names(Data(await client.PostJson(Url + "GetProvince"))));
            Assert.Equal(new[] { U("市"), U("县") }, Names(Data(await client.PostJson(Url + "GetCity", new { idProvince = province }))));
            Assert.Equal(new[] { U("市"), U("县") }, Names(Data(await client.PostJson(Url + "GetCityToProvince", new { idProvince = new[] { province } }))));
            // GetArea lists the places under a city; this city has only the district.
            Assert.Equal(district, (decimal)Data(await client.PostJson(Url + "GetArea", new { idCity = city })).Single()["id"]);
        }

        [Fact]
        public async Task J2_BusinessUnitAndRegionPickers()
        {
            var admin = await Hosts.TorsaNex.SignIn(Person("管理", true).PsnNum);
            // A region is a child dictionary row whose describe is 地区/组织 followed by the BU's long
            // name. GetAreaList finds it from the BU id.
            decimal ht = Bu("HT", "HT");
            En(U("华南"), "地区/组织HT", Parent("地区/组织HT"));

            Assert.Contains("HT", Names(Data(await admin.PostJson(Url + "GetBUList"))));
            Assert.Contains(U("华南"), Names(Data(await admin.PostJson(Url + "GetAreaList", new { BUid = ht }))));
            // An unknown BU id yields null data rather than an empty list.
            Assert.Null(Data(await admin.PostJson(Url + "GetAreaList", new { BUid = -1 })).ToObject<object>());
        }

        [Fact]
        public async Task J3_AttributeDropdowns()
        {
            var client = await Hosts.TorsaNex.SignIn(Person("甲").PsnNum);
            // Each dictionary describe ends with the long BU name (HT or AUTO), matching the BU id
            // each picker is given; the company-nature list takes no BU.
            decimal ht = Bu("HT", "HT"), ae = Bu("AE", "AUTO");
            En(U("民企"), "公司性质", Parent("公司性质"));
            En(U("汽车经销"), "经销商类型AUTO", Parent("经销商类型AUTO"));
            En(U("A级"), "级别HT", Parent("级别HT"));
            En(U("4S店"), "分类AUTO", Parent("分类AUTO"));

            Assert.Contains(U("民企"), Names(Data(await client.PostJson(Url + "GetCompanyTypeList"))));
            Assert.Contains(U("汽车经销"), Names(Data(await client.PostJson(Url + "GetDealerTypeList", new { BUid = ae }))));
            Assert.Contains(U("A级"), Names(Data(await client.PostJson(Url + "GetLevelList", new { BUid = ht }))));
            Assert.Contains(U("4S店"), Names(Data(await client.PostJson(Url + "GetTypeList", new { BUid = ae }))));
            // No power entries are seeded here, and the list for HT is expected to be empty.
            Assert.Empty(Data(await client.PostJson(Url + "GetCustPowerList", new { BUid = ht })));
            // The scale unit reply is compared as a bare string, not read from the data envelope.
            Assert.Equal("万元", (string)await client.PostJson(Url + "GetScaleUnitStr", new { BUid = ae }));
            // The customer kinds new and old come back without being seeded by this test.
            Assert.Equal(new[] { "新", "老" }, Names(Data(await client.PostJson(Url + "GetCustTypeList"))));
        }

        [Fact]
        public async Task J4_ProductCompetitorAndIndustryDropdowns()
        {
            var client = await Hosts.TorsaNex.SignIn(Person("甲").PsnNum);
            decimal ht = Bu("HT", "HT"), ae = Bu("AE", "AUTO");
            // Brands store their BUs as a comma-wrapped list: for HT id 5, the matching brand
            // holds ",5," and the other brand "50". The first must match and the second must not,
            // and the State 0 brand is left out as well.
            Db.Execute("INSERT INTO SFA_CompetingGoods (BrandName, BUid, State) VALUES (@on, @bu, 1), (@off, @bu, 0), (@other, @otherBu, 1)", new { on = U("博世"), off = U("停用"), bu = "," + ht + ",", other = U("他部"), otherBu = (long)ht + "0" });
            // Industries carry the BU name. The AE row's ThirdClass is the brand name that
            // OperatingBrandListSearch returns for a search on that industry.
            Db.Execute("INSERT INTO SFA_Industry (IndustryName, Name, BUName, State, ThirdClass) VALUES (@a, @a, 'HT', 1, 'x'), (@b, @b, 'AE', 1, @brand)", new { a = U("电子"), b = U("汽配"), brand = U("品牌") });
            En(U("手动工具"), "竞品类型", Parent("竞品类型"));

            var brands = Names(Data(await client.PostJson(Url + "CompetingProducts_Channel", new { BUid = (long)ht })));
            Assert.Contains(U("博世"), brands);
            Assert.DoesNotContain(U("停用"), brands);
            Assert.DoesNotContain(U("他部"), brands);
            Assert.Equal(new[] { U("电子") }, Names(Data(await client.PostJson(Url + "GetIndustryListSearch", new { BUid = ht, SearchValues = U("电子") }))));
            // The product-demand search matches part of a competing-type name, so 工具 finds 手动工具.
            Assert.Equal(new[] { U("手动工具") }, Names(Data(await client.PostJson(Url + "ProductDemandListSearch", new { SearchValue = U("工具") }))));
            Assert.Equal(new[] { U("品牌") }, Names(Data(await client.PostJson(Url + "OperatingBrandListSearch", new { BUid = ae, SearchValues = U("汽配") }))));
        }

        [Fact]
        public async Task J5_CustomerAndPersonLookups()
        {
            var me = Person("销售");
            var admin = await Hosts.TorsaNex.SignIn(Person("管理", true).PsnNum);
            decimal ht = Bu("HT", "HT"), fen = En("分销/直供", "客户类型");
            decimal a = Customer(U("分销甲"), fen, ht, me.Id), b = Customer(U("分销乙"), fen, ht, me.Id);

            // GetLikeCustomerList matches part of the company name, here the tag. It returns bare
            // ids, which are sorted for the comparison.
            Assert.Equal(new[] { a, b }, Data(await admin.PostJson(Url + "GetLikeCustomerList", new { customerNameStr = tag })).Select(x => (decimal)x).OrderBy(x => x));
            Assert.Equal("2024-03-05", (string)Data(await admin.PostJson(Url + "GetSAPInfo", new { id = a }))["openTime"]);
            // The customer info looked up by exact name reports the sales rep's name as sales.
            var info = Data(await admin.PostJson(Url + "GetCustomerInfo", new { companyName = U("分销甲") }));
            Assert.Equal(U("销售"), (string)info["sales"]);
            // GetInfoByPerson answers for the signed-in user, so it is called with the rep's own
            // client.
            Assert.Equal(U("销售"), (string)Data(await (await Hosts.TorsaNex.SignIn(me.PsnNum)).PostJson(Url + "GetInfoByPerson"))["personName"]);
            Assert.Equal(me.Id, (decimal)Data(await admin.PostJson(Url + "GetPersonListByKey", new { SearchValue = U("销售") })).Single()["id"]);
        }

        [Fact]
        public async Task J6_PermissionChecks()
        {
            var rep = Person("销售");
            var other = await Hosts.TorsaNex.SignIn(Person("他人").PsnNum);
            var admin = await Hosts.TorsaNex.SignIn(Person("管理", true).PsnNum);
            decimal id = Customer(U("客户"), En("分销/直供", "客户类型"), Bu("HT", "HT"), rep.Id);

            // An empty string means editing is allowed, both for the customer's rep and for an
            // admin. Anyone else gets a refusal message as data, not as an error.
            Assert.Equal("", (string)Data(await (await Hosts.TorsaNex.SignIn(rep.PsnNum)).PostJson(Url + "IsCanUpdateCustomer", new { idCustomer = id })));
            Assert.Equal("", (string)Data(await admin.PostJson(Url + "IsCanUpdateCustomer", new { idCustomer = id })));
            Assert.Equal("您非该客户的销售代表不可编辑！", (string)Data(await other.PostJson(Url + "IsCanUpdateCustomer", new { idCustomer = id })));
            Assert.True((bool)Data(await admin.PostJson(Url + "GetNowIsAdmin")));
            Assert.False((bool)Data(await other.PostJson(Url + "GetNowIsAdmin")));
        }

        [Fact]
        public async Task J7_UploadAndDeletePicture()
        {
            var client = await Hosts.TorsaNex.SignIn(Person("甲").PsnNum);
            // Posts three bytes as picFile with idCustomer 7. The attachment row is stored with
            // SourceId '7' and type Customer, and FilePath is relative to the app's base
            // directory.
            var response = await client.PostFile(Url + "CustomerUploadPic", "picFile", "a.png", new byte[] { 1, 2, 3 }, new Dictionary<string, string> { { "idCustomer", "7" } });
            decimal idAtta = (decimal)Data(Hosts.Parse(await response.Content.ReadAsStringAsync()))["idAtta"];
            string path = Db.Scalar<string>("SELECT FilePath FROM BA_Attachment WHERE Id = @idAtta AND SourceId = '7' AND CodeBusinessType = 'Customer'", new { idAtta });
            Assert.True(File.Exists(AppDomain.CurrentDomain.BaseDirectory + path));

            // Deleting removes both the file on disk and the attachment row.
            Assert.Equal("删除成功", (string)Data(await client.PostJson(Url + "DeleteCustomerPic", new { idAtta })));
            Assert.False(File.Exists(AppDomain.CurrentDomain.BaseDirectory + path));
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM BA_Attachment WHERE Id = @idAtta", new { idAtta }));
        }

        [Fact]
        public async Task J8_CreateCustomersOfEachKind()
        {
            var me = Person("销售");
            var client = await Hosts.TorsaNex.SignIn(me.PsnNum);
            // The channel form passes this brand's id as cP_ChannelId.
            decimal ht = Bu("HT", "HT"), ae = Bu("AE", "AUTO"), brand = Db.Insert("INSERT INTO SFA_CompetingGoods (BrandName, State) VALUES (@name, 1)", new { name = U("品牌") });
            decimal province = Area(U("省"), 1, null), city = Area(U("市"), 2, province);
            En("分销/直供", "客户类型");
            En("渠道", "客户类型");
            En("终端", "客户类型");
            decimal dept = En(U("采购部"), "部门类别", Parent("部门类别")), pos = En(U("经理"), "职位类别", Parent("职位类别"));
            string contacts = JsonConvert.SerializeObject(new[] { new { id = 0, name = "张三", deptTypeId = dept, positionType = pos, phone = "13800000001" }, new { id = 0, name = "李四", deptTypeId = dept, positionType = pos, phone = "13800000002" } });
            // An attachment with SourceId '0' is not yet bound; creating a customer with its id in
            // idAttaList binds it to that customer.
            decimal atta = Db.Insert("INSERT INTO BA_Attachment (CodeBusinessType, SourceId) VALUES ('Customer', '0')");

            var fen = new { pUId = ht, companyName = U("分销"), contacts, sales = me.Id, area = 1, province, city, companyTypeId = 1, sAPNumber = "S1", openAccountTime = "2024-07-01", idAttaList = atta.ToString() };
            Assert.Equal("提交成功！", (string)Data(await Form(client, "AddDistributionCustomer", fen)));
            // Posting the same form again is refused, because that name already exists in this BU.
            Assert.Equal("当前事业部下该客户已存在，请勿重复添加！", (string)(await Form(client, "AddDistributionCustomer", fen))["msg"]);
            decimal fenId = Db.Scalar<decimal>("SELECT Id FROM CUS_Customer WHERE CompanyName = @name", new { name = U("分销") });
            // The distribution form passes province and city as area ids, and City is stored as
            // given.
            Assert.Equal(city, Col<decimal>("City", fenId));
            Assert.Equal(2, Db.Scalar<int>("SELECT COUNT(*) FROM CUS_Contacts WHERE IdCustomer = @fenId", new { fenId }));
            Assert.Equal(fenId.ToString(), Db.Scalar<string>("SELECT SourceId FROM BA_Attachment WHERE Id = @atta", new { atta }));

            // Neither region role covers the place: a DingTalk approval is started.
            var qd = new { custTypeId = 1, pUId = ht, companyName = U("渠道"), contacts, sales = me.Id, area = 1, province = U("省"), city = U("市"), companyTypeId = 1, distributorId = fenId, dealerTypeId = 5, cP_ChannelId = brand.ToString(), levelId = 3, businessTypeId = 4, signContractTime = "2024-08-01" };
            // The channel form passes province and city by name, and Province is stored as the
            // matching area id. ApprovalStatus 0 with a process instance id means the approval has
            // started.
            Assert.Equal("提交成功！", (string)Data(await Form(client, "AddChannelCustomer", qd)));
            decimal qdId = Db.Scalar<decimal>("SELECT Id FROM CUS_Customer WHERE CompanyName = @name", new { name = U("渠道") });
            Assert.Equal(0, Col<int>("ApprovalStatus", qdId));
            Assert.False(string.IsNullOrEmpty(Col<string>("ProcessInstanceId", qdId)));
            Assert.Equal(province, Col<decimal>("Province", qdId));

            // The sales rep holds the region role of the province: no approval.
            People.Grant(me.PsnNum, Role(U("省")));
            // The same names, now with a rep holding the province role, give ApprovalStatus 1 at
            // once, and goodsAmount "99" is stored as 99.
            var zd = new { pUId = ae, companyName = U("终端"), contacts, area = 1, sales = me.Id, province = U("省"), city = U("市"), companyTypeId = 1, scale = 2.5, goodsAmount = "99", custTypeId = 1, CustomerSize = 200 };
            Assert.Equal("提交成功！", (string)Data(await Form(client, "AddTerminalCustomer", zd)));
            decimal zdId = Db.Scalar<decimal>("SELECT Id FROM CUS_Customer WHERE CompanyName = @name", new { name = U("终端") });
            Assert.Equal(1, Col<int>("ApprovalStatus", zdId));
            Assert.Equal(99m, Col<decimal>("GoodsAmount", zdId));
            Assert.Equal(2, Db.Scalar<int>("SELECT COUNT(*) FROM CUS_Contacts WHERE IdCustomer = @zdId", new { zdId }));
        }

        /// <summary>
        /// Each customer kind is created only when every id in idAttaList exists, and the
        /// attachment is then bound to the new customer.
        /// </summary>
        [Fact]
        public async Task CustomerIsCreatedOnceTheAttachmentListIsRight()
        {
            var me = Person("销售");
            var client = await Hosts.TorsaNex.SignIn(me.PsnNum);
            decimal ht = Bu("HT", "HT"), nature = En(U("民企"), "公司性质", Parent("公司性质"));
            En("分销/直供", "客户类型");
            En("渠道", "客户类型");
            En("终端", "客户类型");
            foreach (var (route, name) in new[] { ("AddDistributionCustomer", U("分销")), ("AddChannelCustomer", U("渠道")), ("AddTerminalCustomer", U("终端")) })
            {
                decimal atta = Db.Insert("INSERT INTO BA_Attachment (CodeBusinessType, SourceId) VALUES ('Customer', '0')");
                // companyTypeId carries the company-nature dictionary id, which the terminal
                // approval then shows by name.
                object Fields(string idAttaList) => new { pUId = ht, companyName = name, contacts = "[]", sales = me.Id, area = 1, companyTypeId = nature, custTypeId = 1, signContractTime = "2024-08-01", idAttaList };
                // The first post lists -1, which no attachment has, and its reply is not checked.
                // The second post must still succeed, and for distribution a repeat name would be
                // refused, so the first post created nothing.
                await Form(client, route, Fields(atta + ",-1"));
                Assert.Equal("提交成功！", (string)Data(await Form(client, route, Fields(atta.ToString()))));
                Assert.Equal(Db.Scalar<decimal>("SELECT Id FROM CUS_Customer WHERE CompanyName = @name", new { name }).ToString(), Db.Scalar<string>("SELECT SourceId FROM BA_Attachment WHERE Id = @atta", new { atta }));
            }
            // the terminal customer's approval names its company nature
            Assert.Contains(U("民企"), File.ReadLines(AppDomain.CurrentDomain.BaseDirectory + "Log/DingTalk/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log").Last(l => l.Contains(U("终端"))));
        }

        [Fact]
        public async Task J9_EditEnableAndDeleteCustomer()
        {
            var me = Person("销售");
            var other = Person("接手");
            var client = await Hosts.TorsaNex.SignIn(me.PsnNum);
            decimal ht = Bu("HT", "HT"), id = Customer(U("客户"), En("分销/直供", "客户类型"), ht, me.Id), id2 = Customer(U("客户二"), En("分销/直供", "客户类型"), ht, me.Id);
            decimal province = Area(U("省"), 1, null), city = Area(U("市"), 2, province);
            // The contact list below keeps the first contact by its id under a new name, adds one
            // with id 0 and leaves out the second.
            decimal kept = Db.Insert("INSERT INTO CUS_Contacts (IdCustomer, Name, SalesPersonId, State) VALUES (@id, '旧甲', @sales, 1)", new { id, sales = me.Id });
            decimal dropped = Db.Insert("INSERT INTO CUS_Contacts (IdCustomer, Name, SalesPersonId, State) VALUES (@id, '旧乙', @sales, 1)", new { id, sales = me.Id });
            string contacts = JsonConvert.SerializeObject(new[] { new { id = kept, name = "新甲", deptTypeId = 1, positionType = 1 }, new { id = 0m, name = "新丙", deptTypeId = 1, positionType = 1 } });

            var edit = new { id, pUId = ht, companyName = U("客户改"), contacts, sales = other.Id, area = 9, provinceId = province, cityId = city, sAPNumber = "S2" };
            Assert.Equal("提交成功！", (string)Data(await Form(client, "UpdateCustomer", edit)));
            Assert.Equal(province, Col<decimal>("Province", id));
            Assert.Equal(other.Id, Col<decimal>("SalesRepresentativer", id));
            Assert.Equal("S2", Col<string>("SAPCode", id));
            // Both listed contacts end up under the new rep, the kept one renamed. The contact
            // left out of the list is deleted.
            Assert.Equal("新丙,新甲", Db.Scalar<string>("SELECT GROUP_CONCAT(Name ORDER BY Name) FROM CUS_Contacts WHERE IdCustomer = @id AND SalesPersonId = @sales", new { id, sales = other.Id }));
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM CUS_Contacts WHERE Id = @dropped", new { dropped }));

            // state false disables both customers in one call, so neither keeps Status 1.
            Assert.Equal("修改成功", (string)Data(await client.PostJson(Url + "UpdateState", new { idCustomerList = new[] { id, id2 }, state = false })));
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM CUS_Customer WHERE Id IN (@id, @id2) AND Status = 1", new { id, id2 }));
            Assert.Equal("操作成功", (string)Data(await client.PostJson(Url + "DeleteCustomer", new { id })));
            // DeleteCustomer is a soft delete: the row stays with Ps set.
            Assert.True(Col<bool>("Ps", id));
            // an unknown customer is refused with a plain message, not the stack trace
            Assert.DoesNotContain(" at ", (string)(await Form(client, "UpdateCustomer", new { id = -1, companyName = U("无"), contacts = "[]" }))["msg"]);
        }

        [Fact]
        public async Task UpdateCustomerRefusesAMissingRequiredField()
        {
            var me = Person("销售");
            decimal id = Customer(U("客户"), En("分销/直供", "客户类型"), Bu("HT", "HT"), me.Id), other = Customer(U("客户二"), En("分销/直供", "客户类型"), Bu("HT", "HT"), me.Id);
            decimal col = Db.Insert("INSERT INTO DataPerm_FormEditColInfo (FormCol, FormColDescript) VALUES ('sAPNumber', 'SAP编号')");
            // The same required column is pending for two customers. A value of one space counts
            // as missing, and the refusal names the column's label.
            Db.Execute("INSERT INTO Order_Customer_Required (CustomerColid, CustomerId, personid) VALUES (@col, @id, @person), (@col, @other, @person)", new { col, id, other, person = me.Id });

            var client = await Hosts.TorsaNex.SignIn(me.PsnNum);
            var result = await Form(client, "UpdateCustomer", new { id, pUId = 1, companyName = U("客户"), contacts = "[]", sales = me.Id, sAPNumber = " " });
            Assert.Equal("该客户的[SAP编号]字段未维护数据请维护!\r\n", (string)result["msg"]);
            // once filled, only this customer's entry is done with
            Assert.Equal("提交成功！", (string)Data(await Form(client, "UpdateCustomer", new { id, pUId = 1, companyName = U("客户"), contacts = "[]", sales = me.Id, sAPNumber = "S1" })));
            // The successful save removes only this customer's pending entry, and the other
            // customer's entry stays.
            Assert.Equal(other.ToString(), Db.Scalar<string>("SELECT GROUP_CONCAT(CustomerId) FROM Order_Customer_Required WHERE CustomerColid = @col", new { col }));
        }

        [Fact]
        public async Task J10_ImportNewCustomersAndContacts()
        {
            var me = Person("销售");
            var client = await Hosts.TorsaNex.SignIn(me.PsnNum);
            decimal ht = Bu("HT", "HT");
            En("分销/直供", "客户类型");
            // The same region name also exists under PPE. The import must store the one under the
            // row's BU, HT.
            En(U("华南"), "地区/组织PPE", Parent("地区/组织PPE"));
            decimal south = En(U("华南"), "地区/组织HT", Parent("地区/组织HT")), nature = En(U("民企"), "公司性质", Parent("公司性质"));
            Area(U("省"), 1, null);
            string m = "m" + me.Id;
            // Columns: 2 code, 3 name, 5 the rep's M_UserID, 6 BU, 7 region, 9 province, 13
            // company nature, 14 SAP code. The second row leaves out region, province and nature.
            var rows = Sheet(new[] { (2, U("F1")), (3, U("分销甲")), (4, "销售"), (5, m), (6, "HT"), (7, U("华南")), (9, U("省")), (11, "天河路1号"), (13, U("民企")), (14, "SAP1"), (15, "2024-01-15") },
                             new[] { (2, U("F2")), (3, U("分销乙")), (4, "销售"), (5, m), (6, "HT"), (14, "SAP2") });
            Assert.Equal("导入成功！", (string)Data(await Upload(client, "InputDistributionCustomerExcel", rows)));
            decimal f1 = IdOf(U("F1"));
            Assert.Equal(new[] { me.Id, ht, south, nature }, new[] { Col<decimal>("SalesRepresentativer", f1), Col<decimal>("BusinessDivision", f1), Col<decimal>("AreaId", f1), Col<decimal>("Nature", f1) });
            Assert.Equal(U("分销乙"), Col<string>("CompanyName", IdOf(U("F2"))));
            // A row with no province or city stores 0 in both, not null.
            Assert.Equal(new[] { 0m, 0m }, new[] { Col<decimal>("Province", IdOf(U("F2"))), Col<decimal>("City", IdOf(U("F2"))) });
            // Rows created by the import keep UpdateTime null.
            Assert.Null(Col<DateTime?>("UpdateTime", f1));

            En(U("采购部"), "部门类别", Parent("部门类别"));
            En(U("经理"), "职位类别", Parent("职位类别"));
            string d = "d" + me.Id;
            // The contacts sheet names the rep by the "d" + Id value in column 3 and the customer
            // by name in column 5. Columns 7 and 9 are department and position, looked up by name;
            // a Latin name with a space is accepted too.
            var contacts = Sheet(new[] { (3, d), (4, "HT"), (5, U("分销甲")), (6, "周九"), (7, U("采购部")), (9, U("经理")), (12, "13500000001") },
                                 new[] { (3, d), (4, "HT"), (5, U("分销甲")), (6, "John Smith"), (7, U("采购部")), (9, U("经理")), (12, "13500000002") });
            Assert.Equal("导入成功！", (string)Data(await Upload(client, "InputContactsExcel", contacts)));
            Assert.Equal(2, Db.Scalar<int>("SELECT COUNT(*) FROM CUS_Contacts WHERE IdCustomer = @f1 AND SalesPersonId = @sales AND UpdateTime IS NULL", new { f1, sales = me.Id }));
        }

        [Fact]
        public async Task ChannelAndTerminalImportsStoreTheAreaAndBusinessUnitOfTheRow()
        {
            var me = Person("销售");
            var client = await Hosts.TorsaNex.SignIn(me.PsnNum);
            decimal ht = Bu("HT", "HT");
            En("分销/直供", "客户类型");
            En("渠道", "客户类型");
            decimal zd = En("终端", "客户类型"), areaParent = Parent("地区/组织HT");
            En(U("华东"), "地区/组织PPE", Parent("地区/组织PPE"));
            decimal south = En(U("华南"), "地区/组织HT", areaParent), east = En(U("华东"), "地区/组织HT", areaParent);
            decimal level = En(U("A级"), "级别HT", Parent("级别HT")), type = En(U("制造业"), "HT--终端类型", zd);
            decimal ae = Bu("AE", "AUTO"), autoType = En(U("汽车厂"), "AUTO--终端类型", zd), tool = En(U("手动工具"), "竞品类型", Parent("竞品类型"));
            string userId = me.Id.ToString();
            // The channel sheet gives the rep by plain UserId in column 5, the region in 7, the
            // level name in 25 and new or old in 28.
            var channel = Sheet(new[] { (2, U("Q1")), (3, U("渠道甲")), (5, userId), (6, "HT"), (7, U("华东")), (25, U("A级")), (28, "新") },
                                new[] { (2, U("Q2")), (3, U("渠道乙")), (5, userId), (6, "HT"), (7, U("华南")), (28, "老") });
            Assert.Equal("导入成功！", (string)Data(await Upload(client, "InputChannelCustomerExcel", channel)));
            // Each row's AreaId is the region under HT, even though 华东 also exists under PPE.
            Assert.Equal(new[] { east, south }, new[] { Col<decimal>("AreaId", IdOf(U("Q1"))), Col<decimal>("AreaId", IdOf(U("Q2"))) });
            // The level is stored as the dictionary id in text form.
            Assert.Equal(level.ToString(), Col<string>("Level", IdOf(U("Q1"))));

            // The terminal type in column 24 is looked up among children of the 终端 type whose
            // describe starts with the row's BU, for example AUTO--终端类型. Columns 18 and 21 both
            // store the competing-type id, and column 29 is the size.
            var terminal = Sheet(new[] { (2, U("Z1")), (3, U("终端甲")), (4, "销售"), (5, userId), (6, "HT"), (7, U("华东")), (18, U("手动工具")), (21, U("手动工具")), (24, U("制造业")), (26, "新"), (29, "500") },
                                 new[] { (2, U("Z2")), (3, U("终端乙")), (4, "销售"), (5, userId), (6, "HT"), (26, "老") },
                                 new[] { (2, U("Z4")), (3, U("终端丁")), (4, "销售"), (5, userId), (6, "AUTO"), (24, U("汽车厂")), (26, "新") });
            Assert.Equal("导入成功！", (string)Data(await Upload(client, "InputTerminalCustomerExcel", terminal)));
            decimal z1 = IdOf(U("Z1"));
            Assert.Equal(new[] { ht, east, type, 500m }, new[] { Col<decimal>("BusinessDivision", z1), Col<decimal>("AreaId", z1), Col<decimal>("Type", z1), Col<decimal>("CustomerSize", z1) });
            Assert.Equal(new[] { tool.ToString(), tool.ToString() }, new[] { Col<string>("GoodsTypeId", z1), Col<string>("ProductDemand", z1) });
            Assert.Equal(new[] { ae, autoType }, new[] { Col<decimal>("BusinessDivision", IdOf(U("Z4"))), Col<decimal>("Type", IdOf(U("Z4"))) });

            var unknownArea = Sheet(new[] { (2, U("Z3")), (3, U("终端丙")), (4, "销售"), (5, userId), (6, "HT"), (7, U("无此区")), (26, "新") });
            // A region missing under the row's BU fails the import, and the message names the BU
            // and the region.
            Assert.Equal($"事业部HT，不存在地区/组织：{U("无此区")}", (string)(await Upload(client, "InputTerminalCustomerExcel", unknownArea))["msg"]);
            En(U("国企"), "公司性质", Parent("公司性质")); En(U("一级"), "终端级别", Parent("终端级别")); En(U("展会"), "信息来源", Parent("信息来源"));
            // Each of the three dictionary columns fails with its own label when the value is not
            // found, even though a valid value exists under the same parent.
            foreach (var (col, label) in new[] { (13, "公司性质"), (20, "终端级别"), (23, "信息来源") })
                Assert.Equal($"{label}：{U("无此值")}，系统不存在！", (string)(await Upload(client, "InputTerminalCustomerExcel", Sheet(new[] { (2, U("Z5")), (3, U("终端戊")), (4, "销售"), (5, userId), (6, "HT"), (col, U("无此值")), (26, "新") })))["msg"]);
        }

        [Fact]
        public async Task J11_UpdateCustomersFromExcel()
        {
            var me = Person("销售");
            var next = Person("接手");
            var client = await Hosts.TorsaNex.SignIn(me.PsnNum);
            decimal ht = Bu("HT", "HT"), qd = En("渠道", "客户类型"), zd = En("终端", "客户类型");
            decimal ppe = Bu("PPE", "PPE"), ae = Bu("AE", "AUTO"), autoType = En(U("4S店"), "分类AUTO", Parent("分类AUTO")), tool = En(U("手动工具"), "竞品类型", Parent("竞品类型"));
            En(U("华东"), "地区/组织PPE", Parent("地区/组织PPE"));
            decimal east = En(U("华东"), "地区/组织HT", Parent("地区/组织HT"));
            decimal dealer = En(U("一级"), "经销商类型HT/PPE", Parent("经销商类型HT/PPE")), level = En(U("A级"), "级别HT", Parent("级别HT"));
            decimal type = En(U("制造业"), "分类HT/PPE/CWA", Parent("分类HT/PPE/CWA"));
            decimal q1 = Customer(U("渠道甲"), qd, ht, me.Id, U("Q1")), q2 = Customer(U("渠道乙"), qd, ht, me.Id, U("Q2"));
            decimal contact = Db.Insert("INSERT INTO CUS_Contacts (IdCustomer, Name, SalesPersonId) VALUES (@q1, '联系人', @sales)", new { q1, sales = me.Id });

            Customer(U("渠道丙"), qd, ppe, me.Id);
            // Renaming Q2 to a name that another customer already has in PPE is refused.
            var taken = Sheet(new[] { (2, U("Q2")), (3, U("渠道丙")), (6, "PPE") });
            Assert.Equal($"事业部：PPE，已存在分销/直供客户：{U("渠道丙")}", (string)(await Upload(client, "UpdateChannelExcel", taken))["msg"]);
            // The second row's signing-date range is malformed. The first row's rep change is not
            // applied to Q1's contact either, so nothing from the file is written.
            var badDate = Sheet(new[] { (2, U("Q1")), (5, "i" + next.Id) }, new[] { (2, U("Q2")), (23, "2024-01-01至2025-01-01") });
            Assert.Equal("签约时间：2024-01-01至2025-01-01，格式填写错误！", (string)(await Upload(client, "UpdateChannelExcel", badDate))["msg"]);
            Assert.Equal(me.Id, Db.Scalar<decimal>("SELECT SalesPersonId FROM CUS_Contacts WHERE Id = @contact", new { contact }));

            // Column 5 here holds the IdentityID ("i" + Id). Column 16 is the dealer type, 20 the
            // discount and 32 the state; 禁用 sets Status false.
            var channel = Sheet(new[] { (2, U("Q1")), (5, "i" + next.Id), (7, U("华东")), (16, U("一级")), (25, U("A级")), (32, "禁用") },
                                new[] { (2, U("Q2")), (3, U("渠道乙")), (6, "PPE"), (16, U("一级")), (20, "8") });
            Assert.Equal("导入成功！", (string)Data(await Upload(client, "UpdateChannelExcel", channel)));
            Assert.Equal(new[] { east, ppe }, new[] { Col<decimal>("AreaId", q1), Col<decimal>("BusinessDivision", q2) });
            Assert.Equal(new[] { dealer.ToString(), level.ToString() }, new[] { Col<string>("DistributorType", q1), Col<string>("Level", q1) });
            Assert.Equal(next.Id, Col<decimal>("SalesRepresentativer", q1));
            // Changing Q1's rep also moves Q1's contact to the new rep.
            Assert.Equal(next.Id, Db.Scalar<decimal>("SELECT SalesPersonId FROM CUS_Contacts WHERE Id = @contact", new { contact }));
            Assert.False(Col<bool>("Status", q1));
            Assert.Equal(8m, Col<decimal>("PriceDiscount", q2));

            decimal z1 = Customer(U("终端甲"), zd, ht, me.Id, U("Z1")), z2 = Customer(U("终端乙"), zd, ht, me.Id, U("Z2"));
            decimal z1Contact = Db.Insert("INSERT INTO CUS_Contacts (IdCustomer, Name, SalesPersonId) VALUES (@z1, '联系人', @sales)", new { z1, sales = me.Id });
            // A size of 1.5 is refused, and the first row's rep change is not applied to Z1's
            // contact.
            var badSize = Sheet(new[] { (2, U("Z1")), (5, next.Id.ToString()) }, new[] { (2, U("Z2")), (29, "1.5") });
            Assert.Equal("客户规模：1.5，填写错误！", (string)(await Upload(client, "UpdateTerminalExcel", badSize))["msg"]);
            Assert.Equal(me.Id, Db.Scalar<decimal>("SELECT SalesPersonId FROM CUS_Contacts WHERE Id = @z1Contact", new { z1Contact }));

            // The terminal update gives the rep by plain UserId. Z2 moves to AE, so its type 4S店
            // is looked up under 分类AUTO, and column 33 is stored as the supplier text.
            var terminal = Sheet(new[] { (2, U("Z1")), (5, next.Id.ToString()), (7, U("华东")), (24, U("制造业")), (29, "800") },
                                 new[] { (2, U("Z2")), (6, "AE"), (18, U("手动工具")), (21, U("手动工具")), (24, U("4S店")), (33, "供应商") });
            Assert.Equal("导入成功！", (string)Data(await Upload(client, "UpdateTerminalExcel", terminal)));
            Assert.Equal(new[] { type, 800m, next.Id, east }, new[] { Col<decimal>("Type", z1), Col<decimal>("CustomerSize", z1), Col<decimal>("SalesRepresentativer", z1), Col<decimal>("AreaId", z1) });
            Assert.Equal(new[] { ae, autoType }, new[] { Col<decimal>("BusinessDivision", z2), Col<decimal>("Type", z2) });
            Assert.Equal(new[] { tool.ToString(), tool.ToString(), "供应商" }, new[] { Col<string>("GoodsTypeId", z2), Col<string>("ProductDemand", z2), Col<string>("Supplier", z2) });

            // a region name that two divisions share is stored under the row's division
            decimal f1 = Customer(U("分销甲"), En("分销/直供", "客户类型"), ht, me.Id, U("F1"));
            // The distribution update gives the rep by Number ("n" + Id). 禁用 in column 16 sets
            // Status to 0, and the region is again taken from under HT.
            Assert.Equal("导入成功！", (string)Data(await Upload(client, "UpdateDistributionExcel", Sheet(new[] { (2, U("F1")), (3, U("分销改")), (5, "n" + next.Id), (7, U("华东")), (16, "禁用") }))));
            Assert.Equal(U("分销改"), Col<string>("CompanyName", f1));
            Assert.Equal(new[] { east, next.Id, 0m }, new[] { Col<decimal>("AreaId", f1), Col<decimal>("SalesRepresentativer", f1), Col<decimal>("Status", f1) });
        }

        [Fact]
        public async Task J12_DownloadTemplates()
        {
            var admin = await Hosts.TorsaNex.SignIn(Person("管理", true).PsnNum);
            // Each template name must download as an octet-stream workbook whose first row
            // contains the given header.
            foreach (var (name, header) in new[] { ("联系人", "联系人姓名"), ("一级渠道", "SAP编号"), ("二级渠道", "上级编码"), ("终端", "供应商"), ("行业", "行业名称") })
            {
                var response = await admin.GetAsync(Url + "DownloadTemplate?name=" + Uri.EscapeDataString(name));
                Assert.Equal("application/octet-stream", response.Content.Headers.ContentType.MediaType);
                using var book = new XLWorkbook(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
                Assert.Contains(header, book.Worksheet(1).Row(1).CellsUsed().Select(c => c.GetString()));
            }
            var user = await Hosts.TorsaNex.SignIn(Person("甲").PsnNum);
            // A non-admin gets a JSON refusal instead of a file.
            Assert.Equal("当前人员不是管理员无法下载模版！", (string)(await user.GetJson(Url + "DownloadTemplate?name=终端"))["msg"]);
        }

        [Fact]
        public async Task J13_ProductTrialRecords()
        {
            var admin = await Hosts.TorsaNex.SignIn(Person("管理", true).PsnNum);
            string f1 = U("FI1"), f2 = U("FI2");
            // Both trial records carry the tagged customer name, and only the first has detail
            // rows.
            Db.Execute("INSERT INTO ABP_ProductTrial (Applicant, ApplyDate, ApplySum, Customer, formInstanceId, IsRecycle, ReportDate) VALUES ('甲', '2024-05-01', 1200, @c, @f1, '否', '2024-06-01'), ('乙', '2024-05-03', 800, @c, @f2, '否', '2024-06-03')", new { c = U("客户"), f1, f2 });
            Db.Execute("INSERT INTO ABP_ProductTrialDetail (formInstanceId, ProductNumber, ProductName, ApplyNum, UnitPrice, SumAmount) VALUES (@f1, 'P1', '电钻', 2, 300, 600), (@f1, 'P2', '扳手', 3, 200, 600)", new { f1 });

            // Searching by the tag with page size 1 gives 2 items over 2 pages, and the first page
            // holds the record applied later.
            var page = Data(await admin.PostJson(Url + "GetCustomerProductInfo", new { customerName = tag, pageIndex = 1, pageSize = 1 }));
            Assert.Equal(2, (int)page["totalItemCount"]);
            Assert.Equal(2, (int)page["pageCount"]);
            Assert.Equal(f2, (string)page["dataList"].Single()["formInstanceId"]);
            var detail = Data(await admin.PostJson(Url + "GetCustomerProductDetail", new { formInstanceId = f1, pageIndex = 1, pageSize = 10 }));
            // The first record's two detail rows come back in product-number order.
            Assert.Equal(new[] { "P1", "P2" }, detail["dataList"].Select(x => (string)x["productNum"]));

            // Both records are marked recycled, and an empty recovery date is accepted. The one
            // date given is stored as RecycleDate.
            Assert.Equal("操作成功!", (string)Data(await admin.PostJson(Url + "SetProductInfo", new[] { new { formInstanceId = f1, IsRecycle = "是", recoveryDate = "2024-07-01" }, new { formInstanceId = f2, IsRecycle = "是", recoveryDate = "" } })));
            Assert.Equal(2, Db.Scalar<int>("SELECT COUNT(*) FROM ABP_ProductTrial WHERE formInstanceId IN (@f1, @f2) AND IsRecycle = '是'", new { f1, f2 }));
            Assert.Equal(new DateTime(2024, 7, 1), Db.Scalar<DateTime>("SELECT RecycleDate FROM ABP_ProductTrial WHERE formInstanceId = @f1", new { f1 }));
            // a person who may not see the records changes none of them
            var user = await Hosts.TorsaNex.SignIn(Person("甲").PsnNum);
            // A person who is not allowed fails, and the first record keeps its recycled flag.
            Assert.Equal("操作失败!", (string)(await user.PostJson(Url + "SetProductInfo", new[] { new { formInstanceId = f1, IsRecycle = "否", recoveryDate = "" } }))["msg"]);
            Assert.Equal("是", Db.Scalar<string>("SELECT IsRecycle FROM ABP_ProductTrial WHERE formInstanceId = @f1", new { f1 }));
        }

        [Fact]
        public async Task ImportWithAWrongRowWritesNothing()
        {
            var me = Person("销售");
            var client = await Hosts.TorsaNex.SignIn(me.PsnNum);
            Bu("HT", "HT");
            var rows = Sheet(new[] { (2, U("F1")), (3, U("好")), (4, "销售"), (5, "m" + me.Id), (6, "HT"), (14, "S") },
                             new[] { (2, U("F2")), (3, U("坏")), (4, "销售"), (5, U("无此人")), (6, "HT"), (14, "S") });
            // The second row's rep cannot be resolved, so the message names the value. Neither row
            // is stored, not even the valid first one.
            Assert.Equal($"销售代表UserID：{U("无此人")}，系统无法识别！", (string)(await Upload(client, "InputDistributionCustomerExcel", rows))["msg"]);
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM CUS_Customer WHERE CusCode IN (@a, @b)", new { a = U("F1"), b = U("F2") }));
        }

        [Fact]
        public async Task UnknownCustomerIsRefused()
        {
            var client = await Hosts.TorsaNex.SignIn(Person("甲").PsnNum);
            En("分销/直供", "客户类型");
            // An unknown code in the update sheet is refused, and the message names the code.
            var result = await Upload(client, "UpdateDistributionExcel", Sheet(new[] { (2, U("无此码")), (16, "启用") }));
            Assert.Equal($"编号：{U("无此码")}，客户档案不存在！", (string)result["msg"]);
        }

        [Fact]
        public async Task ImportWithoutAFileIsRefused()
        {
            var client = await Hosts.TorsaNex.SignIn(Person("甲").PsnNum);
            // An empty file is refused with a prompt to choose a file.
            Assert.Equal("请选择要导入的Excel文件", (string)(await Upload(client, "InputContactsExcel", new byte[0]))["msg"]);
            // A request with a form field but no file part fails as well.
            var none = Hosts.Parse(await (await client.PostFile(Url + "InputTerminalCustomerExcel", "file", "x.xlsx", null, new Dictionary<string, string> { { "a", "1" } })).Content.ReadAsStringAsync());
            Assert.False((bool)none["success"]);
        }
    }
}
