// Stand-in for the Sysanix REST API server and Stripe's server (neither reachable here): in memory, stations from stations.json.
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace SysanixApi;

// billing answers unpaid until a test's own code sets Paid
public class Billing
{
    public bool Paid { get; set; }
}

// properties are the JSON the app reads; fields are the server's own and are not serialized
public class User
{
    public string id { get; set; }
    public string namefirst { get; set; }
    public string namelast { get; set; }
    public string email { get; set; }
    public string address1 { get; set; }
    public string address2 { get; set; }
    public string city { get; set; }
    public string state { get; set; }
    public string zip { get; set; }
    public string phone { get; set; }
    public string fullname => namefirst + " " + namelast;
    public bool iscardonfile { get; set; }
    public bool issubscribed { get; set; }
    public string password, resettoken, paymentmethod;
    public int balance;
}

public class Station
{
    public string sStatus { get; set; }
    public string sSerialNo { get; set; }
    public string oAddress1 { get; set; }
    public string oAddress2 { get; set; }
    public string oCity { get; set; }
    public string oState { get; set; }
    public string oZip { get; set; }
    public string sQRCode { get; set; }
    public string sRate { get; set; }
    public bool isSubscriptionRequired { get; set; }
    public bool isConnected { get; set; }
    public bool isAvailable { get; set; }
    public double kw { get; set; }
    public double maxkwh { get; set; }
    public double rate => double.Parse(sRate, System.Globalization.CultureInfo.InvariantCulture);
}

public class Charge
{
    public User user;
    public Station station;
    public DateTime start;
    public DateTime? end;
    public string status = "InProgress";
    public double Kwh(DateTime now) => Math.Round(station.kw * ((end ?? now) - start).TotalHours, 3);
}

public class Transaction
{
    public User user;
    public Station station;
    public DateTime connect, disconnect;
    public string tTimeDate => disconnect.ToString("o");
    public double tkWh { get; set; }
    public double tAmount { get; set; }
    public string tConnect => connect.ToString("o");
    public string tDisconnect => disconnect.ToString("o");
    public string duration => (disconnect - connect).ToString(@"h\:mm");
}

public class Rfid
{
    public User user;
    public string id { get; set; }
    public string rawrfid { get; set; }
    public string itemStatus { get; set; }
}

public class SysanixServer
{
    public string Url { get; private set; }
    public Billing Billing { get; } = new Billing();
    public List<User> Users { get; } = new List<User>();
    public Dictionary<string, User> Tokens { get; } = new Dictionary<string, User>();
    public List<Station> Stations { get; private set; }
    public List<Charge> Charges { get; } = new List<Charge>();
    public List<Transaction> Transactions { get; } = new List<Transaction>();
    public List<Rfid> Rfids { get; } = new List<Rfid>();
    public HashSet<string> PaymentMethods { get; } = new HashSet<string>();
    public List<string> Messages { get; } = new List<string>();
    public TimeSpan Delay { get; set; }     // a slow connection: each request waits this long before it is served

    internal WebApplication app;
    private SemaphoreSlim gate = new SemaphoreSlim(1);
    private int nextid;

    public static SysanixServer Start(string url)
    {
        SysanixServer server = new SysanixServer();
        server.Stations = JsonSerializer.Deserialize<List<Station>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stations.json")),
            new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        server.app = builder.Build();
        server.Map();
        server.app.StartAsync().GetAwaiter().GetResult();
        server.Url = server.app.Urls.First();
        return server;
    }

    public void Stop()
    {
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    // the station ends the charge in progress on it by itself ("Complete", "Failed", "Disconnected")
    public void EndCharge(string serial, string status)
    {
        gate.Wait();
        try { Charge c = Charges.Find(x => x.end == null && x.station.sSerialNo == serial); if (c != null) Finish(c, status, DateTime.UtcNow); }
        finally { gate.Release(); }
    }

    private void Finish(Charge c, string status, DateTime end)
    {
        c.end = end;
        c.status = status;
        c.station.sStatus = "Available";
        c.station.isAvailable = true;
        double kwh = c.Kwh(end);
        Transactions.Insert(0, new Transaction { user = c.user, station = c.station, connect = c.start, disconnect = end, tkWh = kwh, tAmount = Math.Round(kwh * c.station.rate, 2) });
        Console.WriteLine("SysanixApi: charge at " + c.station.sSerialNo + " " + status + ", " + kwh + " kWh");
    }

    // a charge reaching its station's maxkwh completes at the moment it reached it
    private void Tick()
    {
        foreach (Charge c in Charges.Where(x => x.end == null && x.station.maxkwh > 0 && x.Kwh(DateTime.UtcNow) >= x.station.maxkwh).ToList())
        {
            Finish(c, "Complete", c.start.AddHours(c.station.maxkwh / c.station.kw));
        }
    }

    private static User U(HttpContext c) => (User)c.Items["user"];
    private Station Serial(string serial) => Stations.Find(s => s.sSerialNo == serial);
    private static IResult Status(int code) => Results.StatusCode(code);

    private void Map()
    {
        app.Use(async (c, next) =>
        {
            await Task.Delay(Delay);
            await gate.WaitAsync();
            try { Tick(); await next(); }
            finally { gate.Release(); }
            Console.WriteLine("SysanixApi " + c.Request.Method + " " + c.Request.Path + ": " + c.Response.StatusCode);
        });

        RouteGroupBuilder api = app.MapGroup("/api");

        api.MapPost("/newuser", ([FromBody] Dictionary<string, string> b) =>
        {
            string email = b.GetValueOrDefault("uemail")?.ToLower();
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(b.GetValueOrDefault("upassword"))) return Status(400);
            if (Users.Any(u => u.email == email)) return Status(409);
            Users.Add(new User { id = (++nextid).ToString(), email = email, password = b["upassword"], namefirst = b.GetValueOrDefault("unamefirst"), namelast = b.GetValueOrDefault("unamelast"),
                address1 = b.GetValueOrDefault("uaddress1"), address2 = b.GetValueOrDefault("uaddress2"), city = b.GetValueOrDefault("ucity"), state = b.GetValueOrDefault("ustate"),
                zip = b.GetValueOrDefault("uzip"), phone = b.GetValueOrDefault("uphone") });
            return Results.Ok();
        });

        api.MapPost("/login", ([FromBody] Dictionary<string, string> b) =>
        {
            User u = Users.Find(x => x.email == b.GetValueOrDefault("email")?.ToLower());
            if (u == null || u.password != b.GetValueOrDefault("password")) return Status(401);
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = u;
            return Results.Ok(new { token });
        });

        api.MapPost("/lostpassword", ([FromBody] Dictionary<string, string> b) =>
        {
            User u = Users.Find(x => x.email == b.GetValueOrDefault("email")?.ToLower());
            if (u == null) return Status(404);
            u.resettoken = Random.Shared.Next(100000, 1000000).ToString();
            Console.WriteLine("SysanixApi mail to " + u.email + ": your password reset token is " + u.resettoken);
            return Results.Ok();
        });

        api.MapPost("/resetpassword", ([FromBody] Dictionary<string, string> b) =>
        {
            User u = Users.Find(x => x.resettoken != null && x.resettoken == b.GetValueOrDefault("token"));
            if (u == null || string.IsNullOrEmpty(b.GetValueOrDefault("newPassword"))) return Status(400);
            u.password = b["newPassword"];
            u.resettoken = null;
            return Results.Ok();
        });

        // every other call needs a known bearer token
        RouteGroupBuilder auth = api.MapGroup("").AddEndpointFilter(async (f, next) =>
        {
            string header = f.HttpContext.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ") || !Tokens.TryGetValue(header.Substring(7), out User u)) return Status(401);
            f.HttpContext.Items["user"] = u;
            return await next(f);
        });

        auth.MapPost("/logout", (HttpContext c) =>
        {
            foreach (string t in Tokens.Where(x => x.Value == U(c)).Select(x => x.Key).ToList()) Tokens.Remove(t);
            return Results.Ok();
        });

        auth.MapGet("/getuser", (HttpContext c) => Results.Ok(U(c)));

        auth.MapPost("/updateprofile", ([FromBody] Dictionary<string, string> b, HttpContext c) =>
        {
            User u = U(c);
            string email = b.GetValueOrDefault("uemail")?.ToLower();
            if (string.IsNullOrEmpty(email) || Users.Any(x => x != u && x.email == email)) return Status(409);
            u.email = email; u.namefirst = b.GetValueOrDefault("unamefirst"); u.namelast = b.GetValueOrDefault("unamelast");
            u.address1 = b.GetValueOrDefault("uaddress1"); u.address2 = b.GetValueOrDefault("uaddress2"); u.city = b.GetValueOrDefault("ucity");
            u.state = b.GetValueOrDefault("ustate"); u.zip = b.GetValueOrDefault("uzip"); u.phone = b.GetValueOrDefault("uphone");
            return Results.Ok();
        });

        auth.MapPost("/updatepassword", ([FromBody] Dictionary<string, string> b, HttpContext c) =>
        {
            if (U(c).password != b.GetValueOrDefault("oldPassword") || string.IsNullOrEmpty(b.GetValueOrDefault("newPassword"))) return Status(400);
            U(c).password = b["newPassword"];
            return Results.Ok();
        });

        auth.MapGet("/station/{qr}", (string qr) => Stations.Find(s => s.sQRCode == qr) is Station s ? Results.Ok(s) : Status(404));

        auth.MapGet("/stationserial/{serial}", (string serial) => Serial(serial) is Station s ? Results.Ok(s) : Status(404));

        auth.MapPost("/chargestart/{serial}", (string serial, HttpContext c) =>
        {
            User u = U(c);
            Station s = Serial(serial);
            if (s == null) return Status(404);
            if (!s.isAvailable || Charges.Any(x => x.end == null && (x.station == s || x.user == u))) return Status(409);
            if (!u.iscardonfile || (s.isSubscriptionRequired && !u.issubscribed)) return Status(402);
            DateTime now = DateTime.UtcNow;
            Charges.Add(new Charge { user = u, station = s, start = now });
            s.sStatus = "Charging";
            s.isAvailable = false;
            return Results.Ok(new { messageId = Guid.NewGuid().ToString(), timeStarted = now.ToString("o"), status = "Accepted" });
        });

        auth.MapGet("/chargestatus/{serial}/progress", (string serial, HttpContext c) =>
        {
            Station s = Serial(serial);
            if (s == null) return Status(404);
            Charge ch = Charges.LastOrDefault(x => x.user == U(c) && x.station == s);
            DateTime now = DateTime.UtcNow;
            int seconds = ch == null ? 0 : (int)((ch.end ?? now) - ch.start).TotalSeconds;
            double kwh = ch == null ? 0 : ch.Kwh(now);
            return Results.Ok(new { kwh, chargingTimeTotalMinutes = seconds / 60, chargingTimeTotalSeconds = seconds, cost = Math.Round(kwh * s.rate, 2),
                rate = s.rate, qrCode = s.sQRCode, status = ch == null ? "None" : ch.status });
        });

        auth.MapPost("/chargestop/{serial}", (string serial, HttpContext c) =>
        {
            Charge ch = Charges.Find(x => x.end == null && x.user == U(c) && x.station.sSerialNo == serial);
            if (ch == null) return Status(404);
            Finish(ch, "Complete", DateTime.UtcNow);
            return Results.Ok();
        });

        auth.MapGet("/stationuser", (HttpContext c) =>
            Charges.Find(x => x.end == null && x.user == U(c)) is Charge ch ? Results.Ok(new { stationSerial = ch.station.sSerialNo }) : Status(404));

        auth.MapGet("/recentstations", (HttpContext c) => Results.Ok(Transactions.Where(t => t.user == U(c)).GroupBy(t => t.station).Select(g => new
        {
            lastTransactionTime = g.First().tTimeDate, g.Key.oAddress1, g.Key.oAddress2, g.Key.oCity, g.Key.oState, g.Key.oZip, g.Key.sQRCode
        })));

        auth.MapGet("/recenttransactions", (HttpContext c) => Results.Ok(Transactions.Where(t => t.user == U(c))));

        auth.MapGet("/transactionsummary/{days:int}", (int days, HttpContext c) =>
        {
            List<Transaction> list = Transactions.Where(t => t.user == U(c) && (days == 0 || t.disconnect >= DateTime.UtcNow.AddDays(-days))).ToList();
            return Results.Ok(new { totalKwh = list.Sum(t => t.tkWh), totalHoursCharging = (int)list.Sum(t => (t.disconnect - t.connect).TotalHours), totalCost = list.Sum(t => t.tAmount) });
        });

        auth.MapGet("/getrfids/{userid}/rfid", (string userid, HttpContext c) =>
            userid == U(c).id ? Results.Ok(Rfids.Where(r => r.user == U(c))) : Status(404));

        auth.MapPost("/addrfid/{rfid}", (string rfid, HttpContext c) =>
        {
            if (rfid.Length != 10 || !rfid.All(char.IsDigit)) return Status(400);
            if (Rfids.Any(r => r.rawrfid == rfid && r.itemStatus != "DISABLED")) return Status(409);
            Rfids.Add(new Rfid { user = U(c), id = (++nextid).ToString(), rawrfid = rfid, itemStatus = "ENABLED" });
            return Results.Ok();
        });

        auth.MapDelete("/deleterfid/{id}", (string id, HttpContext c) =>
        {
            Rfid r = Rfids.Find(x => x.user == U(c) && x.id == id && x.itemStatus != "DISABLED");
            if (r == null) return Status(404);
            r.itemStatus = "DISABLED";
            return Results.Ok();
        });

        auth.MapPost("/contact", ([FromBody] Dictionary<string, string> b, HttpContext c) =>
        {
            if (string.IsNullOrEmpty(b.GetValueOrDefault("subject")) || string.IsNullOrEmpty(b.GetValueOrDefault("message"))) return Status(400);
            Messages.Add(U(c).email + ": " + b["subject"] + ": " + b["message"]);
            Console.WriteLine("SysanixApi message from " + Messages.Last());
            return Results.Ok();
        });

        auth.MapGet("/accountbalance", (HttpContext c) => Results.Ok(new { amount = U(c).balance }));

        auth.MapPost("/updatecard", ([FromBody] Dictionary<string, string> b, HttpContext c) =>
        {
            string pm = b.GetValueOrDefault("paymentMethodId");
            if (pm == null || !PaymentMethods.Contains(pm)) return Status(400);
            U(c).paymentmethod = pm;
            U(c).iscardonfile = true;
            return Results.Ok();
        });

        auth.MapPost("/addfunds/{amount:int}", (int amount, HttpContext c) =>
        {
            if (amount <= 0) return Status(400);
            if (!U(c).iscardonfile || !Billing.Paid) return Status(402);
            U(c).balance += amount;
            return Results.Ok();
        });

        // 404: the subscription is declined
        auth.MapPost("/subscriptionstart", (HttpContext c) =>
        {
            if (!U(c).iscardonfile || !Billing.Paid) return Status(404);
            U(c).issubscribed = true;
            return Results.Ok();
        });

        auth.MapPost("/subscriptionstop", (HttpContext c) =>
        {
            if (!U(c).issubscribed) return Status(404);
            U(c).issubscribed = false;
            return Results.Ok();
        });

        // Stripe: a payment method for a card whose number passes the Luhn check and whose expiry is not past
        app.MapPost("/v1/payment_methods", async (HttpContext c) =>
        {
            // Any non-empty key after Bearer passes here; Stripe itself answers an unknown key
            // with a 401 invalid-key error.
            if (!c.Request.Headers.Authorization.ToString().StartsWith("Bearer ") || c.Request.Headers.Authorization.ToString().Length < 8)
                return Results.Json(new { error = new { type = "invalid_request_error", message = "You did not provide an API key." } }, statusCode: 401);
            // The form's type field is never read, so a card is made without it; Stripe requires
            // type when a payment method is created.
            IFormCollection f = await c.Request.ReadFormAsync();
            string number = f["card[number]"].ToString().Replace(" ", "");
            int.TryParse(f["card[exp_month]"], out int month);
            int.TryParse(f["card[exp_year]"], out int year);
            DateTime now = DateTime.Now;
            string[] error = !Luhn(number) ? new[] { "incorrect_number", "number", "Your card number is incorrect." }
                : year < now.Year ? new[] { "invalid_expiry_year", "exp_year", "Your card's expiration year is invalid." }
                : month < 1 || month > 12 || (year == now.Year && month < now.Month) ? new[] { "invalid_expiry_month", "exp_month", "Your card's expiration month is invalid." }
                : null;
            if (error != null) return Results.Json(new { error = new { type = "card_error", code = error[0], param = error[1], message = error[2] } }, statusCode: 402);
            string id = "pm_" + Guid.NewGuid().ToString("N").Substring(0, 24);
            PaymentMethods.Add(id);
            // The card object holds only last4 and the expiry; Stripe's also carries fields such
            // as brand and funding.
            return Results.Json(new { id, @object = "payment_method", type = "card", created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), livemode = false,
                card = new { last4 = number.Substring(number.Length - 4), exp_month = month, exp_year = year } });
        });
    }

    private static bool Luhn(string number)
    {
        if (number.Length < 12 || !number.All(char.IsDigit)) return false;
        int sum = 0;
        for (int i = 0; i < number.Length; i++)
        {
            int d = number[number.Length - 1 - i] - '0';
            if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
            sum += d;
        }
        return sum % 10 == 0;
    }
}

internal static class Program
{
    public static void Main(string[] args)
    {
        string url = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://127.0.0.1:5080";
        SysanixServer server = SysanixServer.Start(url);
        Console.WriteLine("SysanixApi listening on " + server.Url + " (API: " + server.Url + "/api/, Stripe: " + server.Url + ")");
        server.app.WaitForShutdown();
    }
}
