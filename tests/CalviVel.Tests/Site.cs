/*
 * Provides the test host and a client helper shared by all test classes. SiteFactory runs the
 * app's Startup in memory through WebApplicationFactory, sets its identity connection string and
 * admin password, and drops and recreates the test database's public schema when an instance is
 * constructed. Tests reach it through the lazily built Shared instance, so in normal use this
 * happens once per run. Db and Change open a new DI scope per call, so each gets its own
 * ApplicationDbContext. Browser wraps one HttpClient and fetches each form page to scrape its
 * antiforgery token before posting. Test parallelization is turned off because every test shares
 * one host and one database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalviVel;
using CalviVel.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalviVel.Tests
{
    // The real Startup over HTTP, against a PostgreSQL test database emptied once per run.
    public class SiteFactory : WebApplicationFactory<Startup>
    {
        /// <summary>
        /// The CALVIVEL_TEST_DB environment variable wins, and a local default is used only when it
        /// is unset.
        /// </summary>
        public static readonly string Connection = Environment.GetEnvironmentVariable("CALVIVEL_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Database=calvivel_test;Username=calvivel;Password=calvivel";
        public const string AdminPassword = "Boss@123456";

        public SiteFactory()
        {
            // As Program does, before Npgsql is first used.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            // The schema is wiped with a plain Npgsql connection before the host starts, so every
            // table and row in public is lost.
            using (var conn = new NpgsqlConnection(Connection))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("DROP SCHEMA public CASCADE; CREATE SCHEMA public;", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Only these two keys are set, so the app reads the test database and knows the
            // password that Browser.Admin signs in with.
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Data:TorvaFenIdentity:ConnectionString"] = Connection,
                ["Data:AdminUser:Password"] = AdminPassword
            }));
        }

        private static SiteFactory shared;
        /// <summary>
        /// The instance is built lazily on first use; without parallel runs, two threads never race
        /// to construct it.
        /// </summary>
        public static SiteFactory Shared => shared ?? (shared = new SiteFactory());

        /// <summary>
        /// The scope and its context are disposed on return, so the query must materialize its
        /// result (First, Count, ToList) inside the lambda; the returned entities are no longer
        /// tracked.
        /// </summary>
        public T Db<T>(Func<ApplicationDbContext, T> query)
        {
            using (IServiceScope scope = Services.CreateScope())
            {
                return query(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
            }
        }

        public void Change(Action<ApplicationDbContext> change)
        {
            // SaveChanges runs once after the change, and the 0 is returned only to fit Db's Func
            // signature.
            Db(db => { change(db); db.SaveChanges(); return 0; });
        }

        /// <summary>
        /// Each CreateClient gives a separate client, so each Browser has its own cookies and
        /// sign-in.
        /// </summary>
        public Browser NewBrowser() => new Browser(CreateClient());

        public AppUser User(string name) => Db(db => db.Users.First(u => u.UserName == name));
        public TblRoll Roll(int id) => Db(db => db.Rolls.First(r => r.RollID == id));
        public long Gold(string name) => Db(db => db.Users.First(u => u.UserName == name).MyGolds);

        /// <summary>
        /// First throws if no row has this code, so settings can only be changed, not created.
        /// </summary>
        public void SetSetting(string code, string content) =>
            Change(db => db.Settings.First(s => s.SettingCode == code).SettingContent = content);

        // A bet of the named player written straight into the database; answers its TransactionID.
        public int Bet(string name, int roll, string type, int gold, int secondsAgo = 0, bool win = false)
        {
            // The entity is captured outside the lambda so its TransactionID, filled in by
            // SaveChanges, can be returned.
            TblGoldTransaction bet = null;
            Change(db =>
            {
                AppUser u = db.Users.First(x => x.UserName == name);
                // The row is stored as approved, and CreatedDate is set secondsAgo in the past so
                // tests can place a bet earlier in time.
                db.TblGoldTransactions.Add(bet = new TblGoldTransaction { UserID = u.Id, UserName = u.UserName, UserInGame = u.InGame,
                    UserEmail = u.Email, RollID = roll, TransactionType = type, TransactionName = type, TransactionGold = gold,
                    IsWIN = win, TransactionStatus = 1, TransactionStatusName = "Approved", CreatedDate = DateTime.Now.AddSeconds(-secondsAgo),
                    ApprovedDate = DateTime.Now, UpdatedDate = DateTime.Now });
            });
            return bet.TransactionID;
        }

        // Rolls taking bets or waiting for a result are cancelled: the betting actions and the feeds take "the" current roll.
        public void CancelOpenRolls() =>
            Change(db => { foreach (TblRoll r in db.Rolls.Where(r => r.RollStatus == 1 || r.RollStatus == 2)) r.RollStatus = 7; });

        private static int counter;
        /// <summary>
        /// A name is the prefix, the last six digits of the clock ticks, then a rising counter,
        /// e.g. "p" with ticks ending 123456 and counter 3 gives "p1234563"; the counter keeps
        /// names distinct within one tick.
        /// </summary>
        public static string Unique(string prefix) => prefix + DateTime.Now.Ticks % 1000000 + (++counter);
    }

    // A person in a browser: cookies kept, forms posted with their antiforgery token.
    public class Browser
    {
        public HttpClient Client { get; }
        public Browser(HttpClient client) { Client = client; }

        public async Task<string> Get(string url)
        {
            HttpResponseMessage res = await Client.GetAsync(url);
            return await res.Content.ReadAsStringAsync();
        }

        public async Task<string> Token(string formUrl)
        {
            string page = await Get(formUrl);
            // The regex expects the attributes in exactly the order name, type, value, and the
            // test fails at once if no token is found.
            Match m = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
            Assert.True(m.Success, "no antiforgery token on " + formUrl);
            return m.Groups[1].Value;
        }

        // Posts fields to postUrl with the token of the form page formUrl; answers the final page.
        public async Task<HttpResponseMessage> Post(string formUrl, string postUrl, params (string, string)[] fields)
        {
            var values = fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)).ToList();
            // Every Post first GETs formUrl, which also sets the antiforgery cookie that must pair
            // with the token.
            values.Add(new KeyValuePair<string, string>("__RequestVerificationToken", await Token(formUrl)));
            return await Client.PostAsync(postUrl, new FormUrlEncodedContent(values));
        }

        public async Task<string> PostText(string formUrl, string postUrl, params (string, string)[] fields)
        {
            return await (await Post(formUrl, postUrl, fields)).Content.ReadAsStringAsync();
        }

        public Task<HttpResponseMessage> Login(string name, string password) =>
            Post("/Account/Login", "/Account/Login", ("Name", name), ("Password", password));

        public static async Task<Browser> Admin()
        {
            Browser b = SiteFactory.Shared.NewBrowser();
            await b.Login("boss", SiteFactory.AdminPassword);
            return b;
        }

        // Registers a new player (in DEFAULT_GROUP) and stays signed in as them; answers the user name.
        public async Task<string> Register(string name = null)
        {
            // The server is the first GameServers row, so at least one must exist.
            name = name ?? SiteFactory.Unique("p");
            int server = SiteFactory.Shared.Db(db => db.GameServers.First().ID);
            // The response is not checked; a failed registration shows up later when the user name
            // is looked up.
            await Post("/Account/Register", "/Account/Register", ("UserName", name), ("Password", "secret1"),
                ("NameInGame", name + "ig"), ("GameServerID", server.ToString()));
            return name;
        }

        // Registers a new player holding gold (see Register); answers the user name.
        public async Task<string> Player(long gold = 1000, long goldLost = 0)
        {
            string name = await Register();
            // Gold and GoldLost are written straight into the database after sign-up.
            SiteFactory.Shared.Change(db => { AppUser u = db.Users.First(x => x.UserName == name); u.MyGolds = gold; u.GoldLost = goldLost; });
            return name;
        }
    }
}
