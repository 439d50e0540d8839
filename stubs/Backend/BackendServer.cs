// Stands in for the game backend that SeldaLor calls (setup, accounts, rating, ads and payment).
// It is no real service: all state is kept in memory and every answer is computed from the request.
// Clients reach it through HTTP_PROXY, so only the path of a request is read, never its host.
// Known app keys come from the setting AppKeys (comma-separated, default sample-app-key); the
// account player1 / secret1 is there from the start. The setting AllowRegister (default true) says
// whether sign-up is open. Codes for phones and e-mails are printed, not sent. The Store side of a
// purchase answers unpaid: a transaction is paid only when its id is in PaidTransactions, which
// nothing here fills.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace SeldaLor.Backend
{
    public static class BackendServer
    {
        private const string Portal = "http://api.gameportal.example";
        private static readonly object Gate = new object();
        private static readonly List<User> Users = new List<User> { new User("player1", Md5("secret1")) { Assets = { ["asset-1"] = "Welcome gift" } } };
        private static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        private static readonly HashSet<string> Reviews = new HashSet<string>();
        private static readonly Dictionary<string, Order> Orders = new Dictionary<string, Order>();
        private static readonly Dictionary<string, string> AdsByPlace = new Dictionary<string, string> { ["place-1"] = "ad-1" };
        private static readonly Dictionary<string, (decimal Price, string Name)> Goods = new Dictionary<string, (decimal, string)> { ["coins.100"] = (0.99m, "100 coins") };
        private static readonly Random Random = new Random();

        /// <summary>
        /// The last code sent to each phone number or e-mail address.
        /// </summary>
        public static ConcurrentDictionary<string, string> SentCodes { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Store transactions that were paid.
        /// </summary>
        public static ConcurrentDictionary<string, bool> PaidTransactions { get; } = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Every request received: its path and its form.
        /// </summary>
        public static ConcurrentQueue<(string Path, Dictionary<string, string> Form)> Received { get; } = new ConcurrentQueue<(string, Dictionary<string, string>)>();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var keys = (app.Configuration["AppKeys"] ?? "sample-app-key").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var allowRegister = app.Configuration.GetValue("AllowRegister", true);
            app.MapPost("/{**path}", async (HttpContext context, string path) =>
            {
                var form = (await context.Request.ReadFormAsync()).ToDictionary(p => p.Key, p => p.Value.ToString());
                Received.Enqueue((path, form));
                lock (Gate)
                {
                    return path == "pay/notify" ? Notify(form) : Answer(keys, allowRegister, path, form, context.Connection.RemoteIpAddress?.ToString());
                }
            });
            return app;
        }

        private static IResult Answer(string[] keys, bool allowRegister, string path, Dictionary<string, string> form, string ip)
        {
            string Get(string name) => form.TryGetValue(name, out var value) ? value : string.Empty;
            Sessions.TryGetValue(Get("token"), out var session);
            var appKey = form.ContainsKey("appkey") ? Get("appkey") : session?.AppKey;
            if (string.IsNullOrEmpty(appKey) || !keys.Contains(appKey))
            {
                return Refuse(401, "Unknown app key or token.");
            }
            if (Get("sign") != Sign(appKey, form))
            {
                return Refuse(403, "Wrong sign.");
            }
            switch (path)
            {
                case "track/event":
                    return Results.Ok();
                case "init":
                    var token = Guid.NewGuid().ToString("N");
                    Sessions[token] = new Session { AppKey = appKey };
                    return Xml(new XElement("ApplicationInfo",
                        new XElement("Token", new XElement("Id", token)),
                        new XElement("Config", new XElement("AppsFlyerConfig", new XElement("Open", "true"), new XElement("AppId", "af-" + appKey), new XElement("DevKey", Md5("dev" + appKey)))),
                        new XElement("Client", new XElement("Utc", DateTime.UtcNow.ToString("o")), new XElement("Ip", ip)),
                        new XElement("GoogleAdUri", "http://www.gameads.example/game?code="),
                        new XElement("Payment", new XElement("Url", Portal + "/pay/apply"))));
            }
            if (session == null)
            {
                return Refuse(401, "Unknown token.");
            }
            var user = session.User;
            switch (path)
            {
                case "init/market":
                case "init/cid":
                case "init/appsflyer":
                    var value = Get(path == "init/market" ? "market" : path == "init/cid" ? "cid" : "data");
                    return string.IsNullOrEmpty(value) ? Refuse(400, "Missing value.") : Results.Ok();
                case "init/language":
                    return Xml(new XElement("ThirdLoginList", new XElement("ThirdLoginItem", new XElement("Id", "Phone"),
                        new XElement("Icon", $"http://www.gameportal.example/icons/phone.{Get("language")}.png"), new XElement("Used", "true"), new XElement("Width", "32"), new XElement("Height", "32"))));
                case "user/signin":
                    var account = Get("account");
                    user = Users.FirstOrDefault(u => (u.Account == account || u.Mobile == account || u.Email == account) && u.PasswordMd5 == Get("password"));
                    return user == null ? Refuse(401, "Wrong account or password.") : SignIn(session, user);
                case "user/signup":
                    if (string.IsNullOrEmpty(Get("account")) || Users.Any(u => u.Account == Get("account")))
                    {
                        return Refuse(409, "The account is taken.");
                    }
                    user = new User(Get("account"), Get("password"));
                    Users.Add(user);
                    return SignIn(session, user);
                case "user/newaccount":
                    var password = Random.Next(10000000, 99999999).ToString(CultureInfo.InvariantCulture);
                    user = new User("guest" + Random.Next(100000, 999999), Md5(password));
                    Users.Add(user);
                    return Xml(UserXml(user, password));
                case "user/code":
                    return SendCode(Get("phone"));
                case "user/phonesignup":
                    if (!TakeCode(Get("phone"), Get("code")))
                    {
                        return Refuse(400, "Wrong code.");
                    }
                    user = Users.FirstOrDefault(u => u.Mobile == Get("phone"));
                    if (user == null)
                    {
                        user = new User("m" + new string(Get("phone").Where(char.IsDigit).ToArray()), string.Empty) { Mobile = Get("phone") };
                        Users.Add(user);
                    }
                    return SignIn(session, user);
                case "user/binding":
                    user = Users.FirstOrDefault(u => u.Account == Get("account"));
                    return user == null ? Refuse(404, "Unknown account.") : Value(user.Mobile == null && user.Email == null);
                case "user/allowregister":
                    return Value(allowRegister);
                case "rating/review":
                    return Reviews.Add(appKey + "/" + Get("userid")) ? Results.Ok() : Refuse(409, "Already reviewed.");
                case "rating/isreviewed":
                    return Value(Reviews.Contains(appKey + "/" + Get("userid")) ? 1 : 0);
                case "ad/get":
                    if (!AdsByPlace.TryGetValue(Get("advertplacekey"), out var adId))
                    {
                        return Refuse(404, "Unknown ad place.");
                    }
                    var media = Get("ispic") == "1" ? new XElement("Image", $"http://www.gameads.example/{adId}.png") : new XElement("Video", $"http://www.gameads.example/{adId}.mp4");
                    return Xml(new XElement("Ad", new XElement("Id", adId), new XElement("ResourceId", "res-" + adId), new XElement("Url", $"http://www.gameads.example/{adId}"), new XElement("Pfn", "Sample.Game_" + adId), media));
                case "ad/show":
                case "ad/click":
                    return AdsByPlace.TryGetValue(Get("advertplacekey"), out adId) && adId == Get("adid") ? Results.Ok() : Refuse(404, "Unknown ad.");
                case "store/getGoodsPay":
                    return Goods.TryGetValue(Get("goodskey"), out var goods)
                        ? Xml(new XElement("PayChannelInfo", new XElement("GoodsKey", Get("goodskey")), new XElement("Price", goods.Price.ToString(CultureInfo.InvariantCulture)), new XElement("Channel", "microsoft")))
                        : Refuse(404, "Unknown goods.");
            }
            if (user == null)
            {
                return Refuse(401, "Not signed in.");
            }
            switch (path)
            {
                case "user/signout":
                    session.User = null;
                    return Results.Ok();
                case "user/profile":
                    return Value("http://www.gameportal.example/user/" + user.Id);
                case "user/bindphonecode":
                    return SendCode(Get("phone"));
                case "user/bindemailcode":
                    return SendCode(Get("email"));
                case "user/bindphone":
                case "user/bindemail":
                    var target = Get(path == "user/bindphone" ? "phone" : "email");
                    if (!TakeCode(target, Get("code")))
                    {
                        return Refuse(400, "Wrong code.");
                    }
                    if (path == "user/bindphone") user.Mobile = target; else user.Email = target;
                    return Xml(UserXml(user, null));
                case "assets":
                    return Xml(new XElement("AssetList", user.Assets.Select(a => new XElement("Asset", new XElement("Id", a.Key), new XElement("Name", a.Value)))));
                case "asset/use":
                    return Xml(new XElement("UseAssetResult", new XElement("Result", user.Assets.Remove(Get("assetid")) ? "true" : "false")));
                case "pay/apply":
                    if (!Goods.TryGetValue(Get("goodskey"), out var price))
                    {
                        return Refuse(404, "Unknown goods.");
                    }
                    var order = new Order { Key = Guid.NewGuid().ToString("N"), Amount = price.Price, Name = price.Name, Secret = Guid.NewGuid().ToString("N"), User = user };
                    Orders[order.Key] = order;
                    return Xml(new XElement("MsPayInfo", new XElement("OrderKey", order.Key), new XElement("NotifyUrl", Portal + "/pay/notify"),
                        new XElement("Amount", order.Amount.ToString(CultureInfo.InvariantCulture)), new XElement("Desc", order.Name), new XElement("CurrencyCode", "USD"),
                        new XElement("SecretKey", order.Secret), new XElement("TransactionId", string.Empty)));
            }
            return Refuse(404, "Unknown call.");
        }

        /// <summary>
        /// The Store's word on an order: fulfilled when its transaction was paid, or cancelled.
        /// </summary>
        private static IResult Notify(Dictionary<string, string> form)
        {
            string Get(string name) => form.TryGetValue(name, out var value) ? value : string.Empty;
            if (!Orders.TryGetValue(Get("orderkey"), out var order))
            {
                return PayResult(404, "Unknown order.");
            }
            var amount = order.Amount.ToString(CultureInfo.InvariantCulture);
            if (Get("sign") != Md5($"microsoft|{amount}|{Get("currencycode")}|{Get("transactionid")}|{Get("status")}|{Md5(order.Secret)}|{order.Key}") || Get("amount") != amount)
            {
                return PayResult(403, "Wrong sign.");
            }
            if (order.State != null)
            {
                return PayResult(409, "The order is " + order.State + ".");
            }
            if (Get("status") != "Succeeded")
            {
                order.State = "cancelled";
                return PayResult(0, null);
            }
            if (!PaidTransactions.ContainsKey(Get("transactionid")))
            {
                return PayResult(402, "Not paid.");
            }
            order.State = "fulfilled";
            order.User.Assets["asset-" + order.Key] = order.Name;
            return PayResult(0, null);
        }

        private static IResult SignIn(Session session, User user)
        {
            session.User = user;
            return Xml(UserXml(user, null));
        }

        private static IResult SendCode(string target)
        {
            if (string.IsNullOrEmpty(target))
            {
                return Refuse(400, "Missing phone or e-mail.");
            }
            var code = Random.Next(100000, 999999).ToString(CultureInfo.InvariantCulture);
            SentCodes[target] = code;
            Console.WriteLine($"Code for {target}: {code}");
            return Results.Ok();
        }

        private static bool TakeCode(string target, string code)
        {
            return !string.IsNullOrEmpty(code) && SentCodes.TryRemove(new KeyValuePair<string, string>(target, code));
        }

        private static XElement UserXml(User user, string password)
        {
            return new XElement("UserInfo", new XElement("Id", user.Id), new XElement("Account", user.Account), password == null ? null : new XElement("Password", password),
                user.Mobile == null ? null : new XElement("Mobile", user.Mobile), user.Email == null ? null : new XElement("Email", user.Email));
        }

        private static IResult PayResult(int errorCode, string message)
        {
            return Xml(new XElement("PayResult", new XElement("Result", errorCode == 0 ? "success" : "fail"), new XElement("ErrCode", errorCode), new XElement("ErrMsg", message)));
        }

        private static IResult Value(object value) => Xml(new XElement("Value", value));

        private static IResult Xml(XElement element) => Results.Text(element.ToString(), "text/xml", Encoding.UTF8);

        private static IResult Refuse(int status, string message) => Results.Text(message, "text/plain", Encoding.UTF8, status);

        /// <summary>
        /// MD5 of the form without its sign, as key=value pairs in ordinal key order joined by '&amp;',
        /// followed by the app key: what a client computes with the same key.
        /// </summary>
        private static string Sign(string appKey, Dictionary<string, string> form)
        {
            return Md5(string.Join("&", form.Where(p => p.Key != "sign").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + appKey);
        }

        private static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        private sealed class User
        {
            public User(string account, string passwordMd5)
            {
                Id = Guid.NewGuid().ToString("N");
                Account = account;
                PasswordMd5 = passwordMd5;
            }

            public string Id { get; }

            public string Account { get; }

            public string PasswordMd5 { get; }

            public string Mobile { get; set; }

            public string Email { get; set; }

            public Dictionary<string, string> Assets { get; } = new Dictionary<string, string>();
        }

        private sealed class Session
        {
            public string AppKey { get; set; }

            public User User { get; set; }
        }

        private sealed class Order
        {
            public string Key { get; set; }

            public decimal Amount { get; set; }

            public string Name { get; set; }

            public string Secret { get; set; }

            public User User { get; set; }

            public string State { get; set; }
        }
    }
}
