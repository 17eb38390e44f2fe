using Microsoft.AspNetCore.Mvc.Testing;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ralrolix.Tests
{
    /// <summary>
    /// The three services, each hosted in-process through its own Program, against the database ralrolix_test
    /// (made fresh by database/up.sh; RALROLIX_TEST_DATABASE names another).
    /// </summary>
    public static class Hosts
    {
        public static readonly string ConnectionString = "Server=127.0.0.1;Port=3306;Database=" + (Environment.GetEnvironmentVariable("RALROLIX_TEST_DATABASE") ?? "ralrolix_test") + ";User ID=ralrolix;Password=ralrolix;CharSet=utf8mb4";
        public const string ClientCredentials = "ralrolix:ralrolix-secret";
        private static readonly bool environment = SetEnvironment();
        public static readonly WebApplicationFactory<Admin.WebApi.Program> Admin = new WebApplicationFactory<Admin.WebApi.Program>();
        public static readonly WebApplicationFactory<TorsaNex.WebApi.Program> TorsaNex = new WebApplicationFactory<TorsaNex.WebApi.Program>();
        public static readonly WebApplicationFactory<RF.WebApi.Program> RF = new WebApplicationFactory<RF.WebApi.Program>();

        private static bool SetEnvironment()
        {
            Environment.SetEnvironmentVariable("ConnectionStrings__Ralrolix", ConnectionString);
            return true;
        }

        /// <summary>Signs the account in through Admin's POST /System/Token (password grant) and returns its token.</summary>
        public static async Task<string> Token(string account)
        {
            var client = Admin.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(ClientCredentials)));
            var result = await client.PostJson("/System/Token", new { grant_type = "password", account, password = "<password>" });
            return (string)result["data"] ?? throw new InvalidOperationException("no token for " + account + ": " + result);
        }

        /// <summary>A client of the service, signed in as the account with a token from /System/Token.</summary>
        public static async Task<HttpClient> SignIn<TProgram>(this WebApplicationFactory<TProgram> host, string account) where TProgram : class
        {
            var client = host.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await Token(account));
            return client;
        }

        /// <summary>Posts the body as JSON and returns the response itself, for answers that are files.</summary>
        public static Task<HttpResponseMessage> Post(this HttpClient client, string url, object body = null)
        {
            return client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json"));
        }

        public static async Task<JToken> PostJson(this HttpClient client, string url, object body = null)
        {
            return Parse(await (await client.Post(url, body)).Content.ReadAsStringAsync());
        }

        public static async Task<JToken> GetJson(this HttpClient client, string url)
        {
            return Parse(await client.GetStringAsync(url));
        }

        /// <summary>Posts a multipart form with one file (and optional fields), as a browser upload does.</summary>
        public static async Task<HttpResponseMessage> PostFile(this HttpClient client, string url, string field, string fileName, byte[] content, IDictionary<string, string> fields = null)
        {
            var form = new MultipartFormDataContent();
            if (content != null)
                form.Add(new ByteArrayContent(content), field, fileName);
            foreach (var pair in fields ?? new Dictionary<string, string>())
                form.Add(new StringContent(pair.Value), pair.Key);
            return await client.PostAsync(url, form);
        }

        public static JToken Parse(string text)
        {
            try { return JToken.Parse(text); }
            catch (JsonReaderException) { return new JValue(text); }
        }
    }

    /// <summary>Reading the services' answers (ResultData: success, msg, data).</summary>
    public static class Results
    {
        /// <summary>The data of a successful answer; fails the test on any other answer.</summary>
        public static JToken Data(JToken result)
        {
            Assert.True((bool)result["success"], result.ToString());
            return result["data"];
        }

        public static string[] Names(JToken list) => list.Select(x => (string)x["name"]).ToArray();
    }

    /// <summary>Rows a test needs, written straight into ralrolix_test; an anonymous object's properties are the @parameters.</summary>
    public static class Db
    {
        public static int Execute(string sql, object args = null)
        {
            using var connection = Open();
            return Command(connection, sql, args).ExecuteNonQuery();
        }

        /// <summary>Runs an INSERT and returns the new identity.</summary>
        public static long Insert(string sql, object args = null)
        {
            using var connection = Open();
            Command(connection, sql, args).ExecuteNonQuery();
            return Convert.ToInt64(Command(connection, "SELECT LAST_INSERT_ID()", null).ExecuteScalar());
        }

        public static T Scalar<T>(string sql, object args = null)
        {
            using var connection = Open();
            var value = Command(connection, sql, args).ExecuteScalar();
            return value == null || value is DBNull ? default : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        private static MySqlConnection Open()
        {
            var connection = new MySqlConnection(Hosts.ConnectionString);
            connection.Open();
            return connection;
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, object args)
        {
            var command = new MySqlCommand(sql, connection);
            foreach (var property in args?.GetType().GetProperties() ?? Array.Empty<System.Reflection.PropertyInfo>())
                command.Parameters.AddWithValue("@" + property.Name, property.GetValue(args) ?? DBNull.Value);
            return command;
        }
    }

    /// <summary>People who sign in: an AC_SysUsers account and the OR_Person with the same PsnNum.</summary>
    public static class People
    {
        public static string NewCode(string prefix = "T") => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>Creates a person and returns (PsnNum, OR_Person.Id).</summary>
        public static (string PsnNum, decimal Id) Create(string name = null)
        {
            string psnNum = NewCode("P");
            Db.Execute("INSERT INTO AC_SysUsers (UserName) VALUES (@psnNum)", new { psnNum });
            long id = Db.Insert("INSERT INTO OR_Person (PsnNum, Name) VALUES (@psnNum, @name)", new { psnNum, name = name ?? psnNum });
            return (psnNum, id);
        }

        /// <summary>Gives the person's account a role (REF_User_Roles); a role named 系统管理员 makes an admin.</summary>
        public static void Grant(string psnNum, decimal roleId)
        {
            Db.Execute("INSERT INTO REF_User_Roles (IdSysUsers, IdSysRoles) SELECT Id, @roleId FROM AC_SysUsers WHERE UserName = @psnNum", new { roleId, psnNum });
        }

        /// <summary>Makes the person an administrator (a new role named 系统管理员) and returns the person.</summary>
        public static (string PsnNum, decimal Id) Admin((string PsnNum, decimal Id) person)
        {
            Grant(person.PsnNum, Db.Insert("INSERT INTO AC_SysRoles (Name, Code, RoleGroup) VALUES ('系统管理员', @code, '系统')", new { code = NewCode("R") }));
            return person;
        }
    }
}
