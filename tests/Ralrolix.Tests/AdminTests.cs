/*
 * Exercises the admin host end to end over HTTP. Each test signs in a freshly created person and
 * seeds rows straight into the test database through Db. It then calls the controllers and checks
 * two things: the JSON envelope, which Data from Results unwraps, and the rows the call left
 * behind. SignIn, BasicClient and Ids are the shared helpers. NewForm builds the form and column
 * rows that the data-permission and stage-required tests both start from. Codes, names and form
 * names come from People.NewCode or a random stage type, so one test's searches do not pick up
 * another's rows.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static Ralrolix.Tests.Results;

namespace Ralrolix.Tests
{
    /// <summary>
    /// Admin service (002): sign-in, role functions, staff, data-permission sets, column rights, customer sharing
    /// and stage-required customer fields, each over HTTP against ralrolix_test.
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// Creates a new person and signs the admin host in as them. It returns the authenticated
        /// client together with the person's number and id, so a test can seed rows owned by, or
        /// assigned to, the caller.
        /// </summary>
        private static async Task<(HttpClient Client, (string PsnNum, decimal Id) Me)> SignIn()
        {
            var me = People.Create();
            return (await Hosts.Admin.SignIn(me.PsnNum), me);
        }

        /// <summary>
        /// Builds an admin client with no token whose requests all carry an HTTP Basic header. The
        /// header value is the base64 of the UTF-8 text passed in, and the token endpoint reads the
        /// client id and secret from it. WrongClientSecretIsRefused shows both a wrong secret and
        /// an unencoded value being refused.
        /// </summary>
        private static HttpClient BasicClient(string credentials)
        {
            var client = Hosts.Admin.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            return client;
        }

        /// <summary>
        /// Reads one numeric key from each element of a JSON array and sorts the values ascending.
        /// Assertions can then compare id sets without depending on the order in which the server
        /// lists them.
        /// </summary>
        private static decimal[] Ids(JToken list, string key) => list.Select(x => (decimal)x[key]).OrderBy(x => x).ToArray();

        /// <summary>
        /// Both grant types of the token endpoint must issue the same token for one account, and a
        /// wrong password must yield a message instead of a token.
        /// </summary>
        [Fact]
        public async Task J1_SignInByPasswordAndByDingTalkCode()
        {
            var person = People.Create();
            // The root of the System route answers with a fixed text, which shows the host is
            // serving before any token call is made.
            Assert.Equal("Hello Word", await Hosts.Admin.CreateClient().GetStringAsync("/System"));
            var client = BasicClient(Hosts.ClientCredentials);
            byte[] account = Encoding.UTF8.GetBytes(person.PsnNum);
            // The expected token is the base64 of the account's UTF-8 bytes, a dot, and the
            // signature the identity filter computes over those same bytes. Both grants below must
            // return exactly this string, so for one account the password grant and the code grant
            // issue identical tokens.
            string expected = Convert.ToBase64String(account) + "." + Ralrolix.AppBase.Filters.HHAuthIdentityAttribute.Signature(account);

            // The password grant uses the seeded password. The code grant on the next line passes
            // the person number as the code and must resolve to the same person.
            Assert.Equal(expected, (string)Data(await client.PostJson("/System/Token", new { grant_type = "password", account = person.PsnNum, password = "<password>" })));
            Assert.Equal(expected, (string)Data(await client.PostJson("/System/Token", new { grant_type = "authorization_code", code = person.PsnNum })));
            // A wrong password still gets a reply, but with a msg field and no token; only the
            // message text is compared.
            Assert.Equal("密码不正确!", (string)(await client.PostJson("/System/Token", new { grant_type = "password", account = person.PsnNum, password = "x" }))["msg"]);
        }

        [Fact]
        public async Task WrongClientSecretIsRefused()
        {
            var person = People.Create();
            // The client id is right but the secret is wrong. The endpoint refuses with the
            // bad-credentials message and no success flag, before the user's password comes into
            // play.
            var result = await BasicClient("ralrolix:wrong").PostJson("/System/Token", new { grant_type = "password", account = person.PsnNum, password = "<password>" });
            Assert.False((bool)result["success"]);
            Assert.Equal("clientId或clientSecret不正确！", (string)result["msg"]);
            var plain = Hosts.Admin.CreateClient();
            // Here the raw credentials go under Basic without base64, so the header cannot be
            // decoded. The reply is a different, generic token failure message, not the bad-secret
            // one.
            plain.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Hosts.ClientCredentials);
            Assert.Equal("获取token异常！", (string)(await plain.PostJson("/System/Token", new { grant_type = "password", account = person.PsnNum, password = "<password>" }))["msg"]);
        }

        [Fact]
        public async Task UnknownAccountIsRefused()
        {
            var client = BasicClient(Hosts.ClientCredentials);
            // NewCode gives a number that no person holds, so both grants fail with an
            // unknown-account message. The two messages differ only in the width of the closing
            // exclamation mark, so each grant's exact text is pinned separately.
            string account = People.NewCode();
            Assert.Equal("账号不存在!", (string)(await client.PostJson("/System/Token", new { grant_type = "password", account, password = "<password>" }))["msg"]);
            Assert.Equal("账号不存在！", (string)(await client.PostJson("/System/Token", new { grant_type = "authorization_code", code = account }))["msg"]);
        }

        [Fact]
        public async Task CallWithoutTokenGets401()
        {
            // With no Authorization header at all, the API answers with a bare 401 status rather
            // than a JSON envelope.
            var response = await Hosts.Admin.CreateClient().GetAsync("/api/PersonRole/GetModule");
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            var client = Hosts.Admin.CreateClient();
            // A bearer value holding only the base64 account, with no dot and no signature part,
            // must also get 401.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Convert.ToBase64String(Encoding.UTF8.GetBytes(People.Create().PsnNum)));
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/PersonRole/GetModule")).StatusCode);
            // a token signed with the client's own credential, which every caller of /System/Token holds
            byte[] account = Encoding.UTF8.GetBytes(People.Create().PsnNum);
            // HMAC-SHA256 is keyed with the part of the client credentials after the colon and
            // computed over the account bytes. The API must reject a token signed this way, so the
            // server's signing key is not the secret that every token caller sends.
            string signature = Convert.ToBase64String(System.Security.Cryptography.HMACSHA256.HashData(Encoding.UTF8.GetBytes(Hosts.ClientCredentials.Split(':')[1]), account));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Convert.ToBase64String(account) + "." + signature);
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/PersonRole/GetModule")).StatusCode);
        }

        /// <summary>
        /// Covers role search, the module and function pickers, and the rule that saving a role's
        /// functions replaces its whole set.
        /// </summary>
        [Fact]
        public async Task J2_GrantMenuFunctionsToRole()
        {
            var (client, _) = await SignIn();
            // Fresh role, module and menu codes keep these rows from matching leftovers of earlier
            // runs in the shared database.
            string code = People.NewCode("R"), module = People.NewCode("M"), menu = People.NewCode("C");
            long role = Db.Insert("INSERT INTO AC_SysRoles (Code, Name, RFlags) VALUES (@code, '销售经理', 0)", new { code });
            // Adds a module row with no parent and MenuType 1, and a menu row under it with
            // MenuType 2. GetModuleFuncs finds the menu's functions through this parent link.
            Db.Execute("INSERT INTO BA_SysMenu (Code, CodeParent, Description, IsVisibled, MenuType, Name, `Order`) VALUES (@module, NULL, '客户管理', 1, 1, '客户管理', 1), (@menu, @module, '客户列表', 1, 2, '客户列表', 1)", new { module, menu });
            long add = Db.Insert("INSERT INTO BA_FunctionAuth (Code, MenuCode, Name) VALUES ('add', @menu, '新增')", new { menu });
            long edit = Db.Insert("INSERT INTO BA_FunctionAuth (Code, MenuCode, Name) VALUES ('edit', @menu, '修改')", new { menu });
            // The role starts with only the add function, so the later save has an existing grant
            // to replace.
            Db.Execute("INSERT INTO AUTH_Role_Command (IdSysRoles, IdFunctionAuth) VALUES (@role, @add)", new { role, add });

            // The search key is the role's unique code, so exactly one role must be found, and it
            // must be this one.
            var roles = Data(await client.PostJson("/api/PersonRole/GetRoleList", new { searchkey = code }));
            Assert.Equal(1, (int)roles["totalItemCount"]);
            Assert.Equal(role, (long)roles["dataList"][0]["id"]);
            Assert.Contains(Data(await client.GetJson("/api/PersonRole/GetModule")), m => (string)m["code"] == module);
            var funcs = Data(await client.GetJson("/api/PersonRole/GetModuleFuncs?code=" + module));
            // The reply for the module has two entries in data, and a single menu entry in dataMap
            // whose funcs are exactly add and edit.
            Assert.Equal(2, funcs["data"].Count());
            Assert.Equal(new decimal[] { add, edit }, Ids(funcs["dataMap"].Single()["funcs"], "id"));
            // After saving with only edit, the role's function list is just edit and add is gone,
            // so Save replaces the set rather than adding to it.
            Assert.Equal("分配成功！", (string)Data(await client.PostJson("/api/PersonRole/Save", new { id = role, funcs = new[] { edit } })));
            Assert.Equal(new decimal[] { edit }, Data(await client.GetJson("/api/PersonRole/GetRoleFunc?id=" + role)).Select(x => (decimal)x).ToArray());
            // Saving with a function id 0 fails. The read after it still shows only edit, so the
            // failed save left the earlier grant in place.
            Assert.False((bool)(await client.PostJson("/api/PersonRole/Save", new { id = role, funcs = new[] { 0 } }))["success"]);
            Assert.Equal(new decimal[] { edit }, Data(await client.GetJson("/api/PersonRole/GetRoleFunc?id=" + role)).Select(x => (decimal)x).ToArray());
        }

        /// <summary>
        /// Staff listing by department and search key, then a handover that moves one rep's
        /// customers and contacts to another person.
        /// </summary>
        [Fact]
        public async Task J3_StaffListAndSalesHandover()
        {
            var (client, _) = await SignIn();
            string dept = People.NewCode("D"), roleCode = People.NewCode("R");
            // The root department with code '1' is created only when no row has that code, because
            // it is shared across runs and the new department hangs under it.
            Db.Execute("INSERT INTO OR_Department (Code, CodeDepartment, Name) SELECT '1', NULL, '总公司' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM OR_Department WHERE Code = '1')");
            Db.Execute("INSERT INTO OR_Department (Code, CodeDepartment, Name) VALUES (@dept, '1', '销售部')", new { dept });
            var source = People.Create("张三");
            var target = People.Create("李四");
            // Only the source gets a mobile number, so searching by '138' in this department
            // matches that one row. The target is given a leave date.
            Db.Execute("UPDATE OR_Person SET CodeDepartment = @dept, PsnMobilePhone = '13800000001' WHERE Id = @Id", new { dept, source.Id });
            Db.Execute("UPDATE OR_Person SET CodeDepartment = @dept, LeaveDate = NOW() WHERE Id = @Id", new { dept, target.Id });
            long role = Db.Insert("INSERT INTO AC_SysRoles (Code, Name, RFlags) VALUES (@roleCode, '销售', 0)", new { roleCode });
            // The source holds exactly one role and one department link, which the staff row below
            // reports as roleNames and depName.
            People.Grant(source.PsnNum, role);
            Db.Execute("INSERT INTO REF_Person_Department (IdPerson, CodeDepartment) VALUES (@Id, @dept)", new { source.Id, dept });
            // The source owns one customer and one contact; the handover must move both of them.
            long customer = Db.Insert("INSERT INTO CUS_Customer (CompanyName, SalesRepresentativer) VALUES ('客户A', @Id)", new { source.Id });
            long contact = Db.Insert("INSERT INTO CUS_Contacts (Name, IdCustomer, SalesPersonId) VALUES ('联系人', @customer, @Id)", new { customer, source.Id });

            // A recursive JSONPath search over the department tree collects every id at any depth,
            // and one of them must be the new department's code.
            Assert.Contains(Data(await client.PostJson("/api/PersonUser/GetDepartmentTreeList")).SelectTokens("$..id"), x => (string)x == dept);
            var staff = Data(await client.PostJson("/api/PersonUser/GetDataList", new { codeDepartment = dept, searchkey = "138" }));
            Assert.Equal(1, (int)staff["totalItemCount"]);
            var row = staff["dataList"].Single();
            // With one role and one department link, roleNames is that role's name and depName is
            // that department's name.
            Assert.Equal(("13800000001", "销售", "销售部"), ((string)row["phoneNumber"], (string)row["roleNames"], (string)row["depName"]));

            // After the handover, the customer's sales rep and the contact's salesperson both
            // point at the target, even though the target has a leave date.
            Assert.Equal("修改成功", (string)Data(await client.PostJson("/api/PersonUser/ChangeSales", new { sourcesale = source.Id, targetsale = target.Id })));
            Assert.Equal(target.Id, Db.Scalar<decimal>("SELECT SalesRepresentativer FROM CUS_Customer WHERE Id = @customer", new { customer }));
            Assert.Equal(target.Id, Db.Scalar<decimal>("SELECT SalesPersonId FROM CUS_Contacts WHERE Id = @contact", new { contact }));
        }

        /// <summary>A new form with one condition column and two editable columns; returns (formId, colId, editCol1, editCol2).</summary>
        private static (long Form, long Col, long Edit1, long Edit2) NewForm()
        {
            // The form name is made unique on each call, so forms from different tests never share
            // permission sets or column rights.
            long form = Db.Insert("INSERT INTO DataPerm_FormInfo (CanBeSelect, FormName) VALUES (1, @name)", new { name = People.NewCode("表单") });
            // The condition column stores initColNameList as comma-separated text, and
            // GetFormColList returns it split into an array of names.
            long col = Db.Insert("INSERT INTO DataPerm_FormColInfo (FormId, FormCol, FormColDescript, ConColType, initColNameList) VALUES (@form, 'CompanyName', '客户名称', 'text', 'Id,Name')", new { form });
            // Each editable column has a FormCol ('address', 'cuscode') and a FormColDescript
            // label. J5 reads rights back by FormCol, and the J8 messages quote the label.
            long edit1 = Db.Insert("INSERT INTO DataPerm_FormEditColInfo (FormId, FormCol, FormColBack, FormColDescript) VALUES (@form, 'address', 'Address', '地址')", new { form });
            long edit2 = Db.Insert("INSERT INTO DataPerm_FormEditColInfo (FormId, FormCol, FormColBack, FormColDescript) VALUES (@form, 'cuscode', 'CusCode', '客户编码')", new { form });
            return (form, col, edit1, edit2);
        }

        /// <summary>
        /// Defines a data-permission set through the pickers, loads it, edits it in place and
        /// checks what a failed edit leaves behind.
        /// </summary>
        [Fact]
        public async Task J4_DefineDataPermissionSet()
        {
            var (client, _) = await SignIn();
            var f = NewForm();
            // One operator is linked to the condition column, so that column's operator list must
            // contain exactly this one.
            long ope = Db.Insert("INSERT INTO Enum_ValueOpe (Description, Value) VALUES ('等于', '=')");
            Db.Execute("INSERT INTO Ref_FormCol_ValueOpe (FromColId, ValueOpeId) VALUES (@Col, @ope)", new { f.Col, ope });
            string memberName = People.NewCode("王");
            var member = People.Create(memberName);

            Assert.Equal(new[] { "Id", "Name" }, Data(await client.GetJson("/api/DateAuth/GetFormColList?formid=" + f.Form)).Single()["initColNameList"].Select(x => (string)x));
            Assert.Equal("=", (string)Data(await client.GetJson("/api/DateAuth/GetFormColOpeList?formcolid=" + f.Col)).Single()["value"]);
            // The member's name is unique, so the person tree search returns this person alone,
            // keyed by person number.
            Assert.Equal(member.PsnNum, (string)Data(await client.GetJson("/api/DateAuth/GetPersonTreeList?Content=" + Uri.EscapeDataString(memberName))).Single()["code"]);
            // The editable columns come back with colEditId; once sorted, they are the two that
            // NewForm inserted.
            Assert.Equal(new decimal[] { f.Edit1, f.Edit2 }, Ids(Data(await client.GetJson("/api/DateAuth/SelectEditColumeList?formid=" + f.Form)), "colEditId"));

            // The set has one person member (MemberIdType 2), one range of type 4 with a single
            // condition on the CompanyName column, and one column right on Edit1.
            Data(await client.PostJson("/api/DateAuth/SaveDataPerm", new
            {
                FormId = f.Form, PermName = "华东", PermDescribe = "新建",
                PermMember = new[] { new { MemberCode = member.PsnNum, MemberIdType = 2 } },
                PermRange = new[] { new { RangeType = 4, RangeContentList = new[] { new { ColMatchId = 1, ColOpeId = (int)ope, Connectid = (int?)null, FormColId = (int)f.Col, order = 1, Value = "客户A" } } } },
                PermCol = new[] { new { ColId = f.Edit1, ColPerm = 1 } }
            }));
            // The form is new, so its only permission set is the one just saved.
            long perm = (long)Data(await client.GetJson("/api/DateAuth/GetPermList?formid=" + f.Form)).Single()["id"];
            var set = Data(await client.GetJson("/api/DateAuth/SelectSinglePermInfo?permid=" + perm));
            Assert.Equal(memberName, (string)set["permMember"].Single()["name"]);
            var content = set["permRange"].Single()["rangeContentList"].Single();
            // The condition was saved with a null Connectid, and it comes back as 0.
            Assert.Equal(("客户A", 0), ((string)content["value"], (int)content["connectid"]));

            // The loaded set is changed in place and posted back. It is renamed, its column right
            // is swapped for Edit2 with right 0, and a second range of type 1 is added that reuses
            // the first range's content object.
            set["permName"] = "华东2";
            set["permCol"] = new JArray(JObject.FromObject(new { ColId = f.Edit2, ColPerm = 0 }));
            ((JArray)set["permRange"]).Add(JObject.FromObject(new { RangeType = 1, RangeContentList = new[] { content } }));
            Assert.Equal("更新成功!", (string)Data(await client.PostJson("/api/DateAuth/EditSinglePermInfo", set)));
            Assert.Equal("华东2", Db.Scalar<string>("SELECT PermName FROM DataPerm_Setting WHERE Id = @perm", new { perm }));
            Assert.Equal(f.Edit2, Db.Scalar<long>("SELECT EditColId FROM Ref_DataPerm_ColPerm WHERE DataPermId = @perm", new { perm }));
            // After the edit there are two ranges but only one content row across them, so the
            // content copied into the type 1 range does not add a second row.
            Assert.Equal(2, Db.Scalar<int>("SELECT COUNT(*) FROM Ref_DataPerm_Range WHERE DataPermId = @perm", new { perm }));
            Assert.Equal(1, Db.Scalar<int>("SELECT COUNT(*) FROM Ref_RefRange_Content c JOIN Ref_DataPerm_Range r ON r.Id = c.RefDataPermRangeId WHERE r.DataPermId = @perm", new { perm }));
            // Replacing the ranges with one type 4 range that has no content list makes the edit
            // fail. The type 1 range from the previous edit is still stored afterwards.
            set["permRange"] = new JArray(JObject.FromObject(new { RangeType = 4 }));
            Assert.False((bool)(await client.PostJson("/api/DateAuth/EditSinglePermInfo", set))["success"]);
            Assert.Equal(1, Db.Scalar<int>("SELECT COUNT(*) FROM Ref_DataPerm_Range WHERE DataPermId = @perm AND RangeType = 1", new { perm }));
        }

        /// <summary>
        /// Column rights from several permission sets that apply to one person are merged per
        /// column.
        /// </summary>
        [Fact]
        public async Task J5_ColumnRightsMergeAcrossSets()
        {
            // The second signed-in person defines the sets; the first is their subject, once by
            // person and once through a department.
            var (client, me) = await SignIn();
            var (other, _) = await SignIn();
            var f = NewForm();
            string dept = People.NewCode("D");
            // The subject is moved into a new department, so a set can name that department's code
            // as a member of type 1.
            Db.Execute("UPDATE OR_Person SET CodeDepartment = @dept WHERE Id = @Id", new { dept, me.Id });
            // Two sets on the same form. The person set gives Edit1 right 0 and Edit2 right 1; the
            // department set gives Edit1 right 1 and Edit2 right 0.
            foreach (var (code, type, perm1, perm2) in new[] { (me.PsnNum, 2, 0, 1), (dept, 1, 1, 0) })
                Data(await other.PostJson("/api/DateAuth/SaveDataPerm", new
                {
                    FormId = f.Form, PermName = "列权限", PermDescribe = "",
                    PermMember = new[] { new { MemberCode = code, MemberIdType = type } },
                    PermRange = new object[0],
                    PermCol = new[] { new { ColId = f.Edit1, ColPerm = perm1 }, new { ColId = f.Edit2, ColPerm = perm2 } }
                }));

            var rights = Data(await client.GetJson("/api/DateAuth/SelectEditColumePermList?formid=" + f.Form));
            // Each column is granted by one of the two sets, and both come back with right 1, so a
            // right given by either set wins over a 0 from the other.
            Assert.Equal(new[] { ("address", 1), ("cuscode", 1) }, rights.Select(x => ((string)x["formCol"], (int)x["colPerm"])).OrderBy(x => x.Item1));
            // The person who created the sets is a member of neither, so they see no column rights
            // at all.
            Assert.Empty(Data(await other.GetJson("/api/DateAuth/SelectEditColumePermList?formid=" + f.Form)));
        }

        /// <summary>
        /// Covers sharing a customer with a person, the permission sets generated per share module,
        /// changing modules and cancelling the share.
        /// </summary>
        [Fact]
        public async Task J6_ShareCustomerChangeModulesAndCancel()
        {
            // The sharer is made an admin. Later in this test it shares a customer whose sales rep
            // is someone else, while the non-admin target is refused the same kind of action.
            var sharer = People.Admin(People.Create());
            var client = await Hosts.Admin.SignIn(sharer.PsnNum);
            var (rep, owner) = await SignIn();
            string targetName = People.NewCode("李");
            var target = People.Create(targetName);
            string name = People.NewCode("渠道客户");
            // Type 87 is owned by the rep; the second customer, of type 88, has no sales rep. Both
            // types are among the seeded stage types that J7 lists.
            long customer = Db.Insert("INSERT INTO CUS_Customer (CompanyName, CustomerTypeId, Status, ApprovalStatus, SalesRepresentativer) VALUES (@name, 87, 1, 1, @Id)", new { name, owner.Id });
            long other = Db.Insert("INSERT INTO CUS_Customer (CompanyName, CustomerTypeId, Status, ApprovalStatus) VALUES ('其他', 88, 1, 1)");
            long contact = Db.Insert("INSERT INTO CUS_Contacts (Name, IdCustomer) VALUES ('联系人', @customer)", new { customer });
            // One trial record carries the exact customer name and one a longer name that starts
            // with it. Only the exact match appears in the generated set after the module change.
            long trial = Db.Insert("INSERT INTO ABP_ProductTrial (Customer) VALUES (@name)", new { name });
            Db.Execute("INSERT INTO ABP_ProductTrial (Customer) VALUES (CONCAT(@name, '分公司'))", new { name });

            Assert.Equal(target.Id, (decimal)Data(await client.GetJson("/api/CustomerShare/SalePersonList?value=" + Uri.EscapeDataString(targetName))).Single()["salespersonid"]);
            // The select list is limited to the posted ids and filtered by name, so only the named
            // customer of the two comes back.
            Assert.Equal(new decimal[] { customer }, Ids(Data(await client.PostJson("/api/CustomerShare/CustomerSelectList", new { CustomerIdList = new[] { customer, other }, value = name })), "customerid"));
            Assert.True((bool)Data(await rep.PostJson("/api/CustomerShare/CustomerCanBeSare", new { CustomerIdList = new[] { customer } })));
            // The rep may share its own customer. A list that also holds a customer it does not
            // represent is refused, and the message names that customer.
            Assert.Equal("客户【其他】的销售代表非当前操作人无法分享", (string)(await rep.PostJson("/api/CustomerShare/CustomerCanBeSare", new { CustomerIdList = new[] { customer, other } }))["msg"]);
            // An id of 0 that matches no customer also fails the check.
            Assert.False((bool)(await rep.PostJson("/api/CustomerShare/CustomerCanBeSare", new { CustomerIdList = new[] { 0 } }))["success"]);

            // Shares the one customer with the target under share module 1.
            Assert.Equal("分享成功!", (string)Data(await client.PostJson("/api/CustomerShare/ShareCustomer", new { ShareCustomerList = new[] { customer }, SalesPersonList = new[] { target.Id }, ShareModelList = new[] { 1 } })));
            long share = Db.Scalar<long>("SELECT Id FROM Share_DetailInfo WHERE ShareCustomer = @customer AND SharePerson = @Id AND TargetPerson = @target", new { customer, sharer.Id, target = target.Id });
            var stranger = await Hosts.Admin.SignIn(target.PsnNum);
            // Signed in, the target cannot reshare the customer to its owner, because the target
            // is not the customer's rep.
            Assert.Equal($"客户【{name}】的销售代表非当前操作人无法分享", (string)(await stranger.PostJson("/api/CustomerShare/ShareCustomer", new { ShareCustomerList = new[] { customer }, SalesPersonList = new[] { owner.Id } }))["msg"]);
            // The target neither made the share nor represents the customer, so both changing the
            // modules and cancelling fail for it.
            Assert.False((bool)(await stranger.PostJson("/api/CustomerShare/ChangeShareModel", new { ShareDetailId = share, ShareModelIdList = new int[0] }))["success"]);
            Assert.False((bool)(await stranger.PostJson("/api/CustomerShare/CancelShare", new { ShareDetailId = share }))["success"]);
            // Reads the condition value of the permission set that the share generated for the
            // target on a given form id, or null when no such set exists.
            Func<int, string> generated = form => Db.Scalar<string>("SELECT c.Value FROM DataPerm_Setting s JOIN Ref_DataPerm_Range r ON r.DataPermId = s.Id JOIN Ref_RefRange_Content c ON c.RefDataPermRangeId = r.Id JOIN Ref_DataPerm_Member m ON m.DataPermId = s.Id WHERE s.ShareID = @share AND s.FormId = @form AND s.IsShare = 1 AND m.MemberCode = @PsnNum", new { share, form, target.PsnNum });
            // Under module 1, the generated sets on forms 6 and 18 hold the customer id and the
            // contact id.
            Assert.Equal((customer.ToString(), contact.ToString()), (generated(6), generated(18)));

            // Switching to module 3 alone replaces the stored module list and the generated sets.
            // The form 18 set disappears, and a form 21 set now holds the exact-name trial's id.
            Data(await client.PostJson("/api/CustomerShare/ChangeShareModel", new { ShareDetailId = share, ShareModelIdList = new[] { 3 } }));
            Assert.Equal(3, Db.Scalar<long>("SELECT ShareModelid FROM Share_DetailInfo_Model WHERE ShareDetailInfoId = @share", new { share }));
            Assert.Equal(((string)null, trial.ToString()), (generated(18), generated(21)));

            // Cancelling by customer id removes the share detail and every permission set carrying
            // its ShareID. Both counts are non-negative, so a zero sum means both are zero.
            Assert.Equal("取消分享成功!", (string)Data(await client.PostJson("/api/CustomerShare/CancelShare", new { CustomerIdList = new[] { customer } })));
            Assert.Equal(0, Db.Scalar<int>("SELECT COUNT(*) FROM Share_DetailInfo WHERE Id = @share", new { share }) + Db.Scalar<int>("SELECT COUNT(*) FROM DataPerm_Setting WHERE ShareID = @share", new { share }));
        }

        /// <summary>
        /// Lists the stage types and their stages, then saves and reads which stages make each
        /// editable column required.
        /// </summary>
        [Fact]
        public async Task J7_ConfigureStageRequiredFields()
        {
            var (client, _) = await SignIn();
            // the seeded customer types under their parent 客户类型
            var stageTypes = Data(await client.PostJson("/api/TaskStageRequired/StageTypeSelectList"));
            // Each type is joined into one string of id, name and form id, so a single comparison
            // checks the order and all three fields of both seeded types.
            Assert.Equal(new[] { "87 渠道 6", "88 终端 7" }, stageTypes.Select(x => $"{(int)x["stageTypeId"]} {x["stageTypename"]} {x["formid"]}"));
            // A random type id from 100000 to 899999 keeps this test's two stages apart from those
            // of other types.
            long type = new Random().Next(100000, 900000);
            long s1 = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn) VALUES (@type, '初访', 1)", new { type });
            long s2 = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn) VALUES (@type, '需求', 2)", new { type });
            Assert.Equal(new decimal[] { s1, s2 }, Ids(Data(await client.GetJson("/api/TaskStageRequired/GetVisitStageSelectList?stageTypeId=" + type)), "stageid"));
            var f = NewForm();

            // The second save lists Edit1 with only s2 and Edit2 with only s1, and the read shows
            // exactly that. A save therefore replaces each listed column's stages instead of
            // adding to them.
            Data(await client.PostJson("/api/TaskStageRequired/SaveCustomerColStageList", new[] { new { FormEditColId = f.Edit1, StageidList = new[] { s1, s2 } } }));
            Data(await client.PostJson("/api/TaskStageRequired/SaveCustomerColStageList", new[] { new { FormEditColId = f.Edit1, StageidList = new[] { s2 } }, new { FormEditColId = f.Edit2, StageidList = new[] { s1 } } }));
            var cols = Data(await client.GetJson("/api/TaskStageRequired/GetCustomerColStageList?formid=" + f.Form));
            Assert.Equal(new[] { new decimal[] { s2 }, new decimal[] { s1 } }, cols.OrderBy(x => (long)x["formColId"]).Select(x => x["stageIdList"].Select(s => (decimal)s).ToArray()));
        }

        /// <summary>
        /// Checks the stage-required messages for a customer at a given stage, the pending entries
        /// they record and the mobile entry call.
        /// </summary>
        [Fact]
        public async Task J8_EnforceStageRequiredFields()
        {
            var (client, me) = await SignIn();
            var f = NewForm();
            // Places both stages ten below the lowest existing Sn, so they come before any stage
            // already present. With no stages at all, COALESCE gives 0, so s1 gets -10 and s2 gets
            // -9.
            decimal sn = Db.Scalar<decimal>("SELECT COALESCE(MIN(Sn), 0) - 10 FROM DV_VisitStage");
            long s1 = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn) VALUES (88, '初访', @sn)", new { sn });
            long s2 = Db.Insert("INSERT INTO DV_VisitStage (IdType, Name, Sn) VALUES (88, '需求', @sn + 1)", new { sn });
            // Edit1, the address column, is required from s1; Edit2, the customer code column, is
            // required from s2.
            Db.Execute("INSERT INTO Ref_Task_Column (ColumnId, StageId) VALUES (@Edit1, @s1), (@Edit2, @s2)", new { f.Edit1, f.Edit2, s1, s2 });
            // The customer is at stage s2 with no Address and a CusCode of one space, so both
            // requirements count as unmet.
            long customer = Db.Insert("INSERT INTO CUS_Customer (CompanyName, CustomerTypeId, CusCode, SalesRepresentativer, visitStage) VALUES ('终端A', 88, ' ', @Id, @s2)", new { me.Id, s2 });
            string address = "客户【终端A】的【地址】字段在阶段【初访】中", code = "客户【终端A】的【客户编码】字段在阶段【需求】中";

            var check = Data(await client.GetJson($"/api/TaskStageRequired/CustomerStageRequiredIsSave?customerid={customer}&stageid={s2}"));
            // Checking at s2 also reports the s1 field, which has the lower Sn. Each line ends in
            // CRLF, and clientype is the customer type's name.
            Assert.Equal((address + "是必填项请维护!\r\n" + code + "是必填项请维护!\r\n", "终端"), ((string)check["errmsg"], (string)check["clientype"]));
            // The check stores one pending row per missing field for this person and customer. The
            // mobile entry call then returns this customer.
            Assert.Equal(2, Db.Scalar<int>("SELECT COUNT(*) FROM Order_Customer_Required WHERE personid = @Id AND CustomerId = @customer", new { me.Id, customer }));
            var mobile = Data(await client.GetJson("/api/TaskStageRequired/MobileEnterIsShowCutomerEdit"));
            Assert.Equal((customer, "终端"), ((long)mobile["customerId"], (string)mobile["divtype"]));
            // The check without a stage reports only the address line, ending in CRLF.
            Assert.Equal(address + "需维护!\r\n", (string)Data(await client.GetJson("/api/TaskStageRequired/BeforSelectJudge?customerid=" + customer))["errormsg"]);

            Db.Execute("UPDATE CUS_Customer SET Address = '上海' WHERE Id = @customer", new { customer });
            // Once the address is filled, the check at s2 lists only the code. This variant ends
            // its line with a bare LF.
            Assert.Equal(code + "需维护!\n", (string)Data(await client.GetJson($"/api/TaskStageRequired/BeforSelectJudgeFirst?customerid={customer}&stageid={s2}"))["errormsg"]);
            // At s1 nothing remains missing, so the result is plain true rather than a message.
            Assert.True((bool)Data(await client.GetJson($"/api/TaskStageRequired/BeforSelectJudgeFirst?customerid={customer}&stageid={s1}")));
        }
    }
}
