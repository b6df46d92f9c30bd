// The backend replacement server (a stand-in for the real Ask Steve backend): the in-memory data and its rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public abstract class Row { public int Id; public DateTime CreatedAt = DateTime.UtcNow; public DateTime UpdatedAt = DateTime.UtcNow; }

    public class User : Row
    {
        public string Email = "", Username = "", DisplayName = "", Gender = "", Birthday = "", Picture, Shoutout, PasswordHash, Salt;
        public int GenderVisibility = 1, BirthdayVisibility = 1, DisplayNameVisibility = 1, Ftue, Mocash, WelcomeMocash;
        public bool TutorialDone, Disabled;
        public string LastDailyGift;                        // "yyyy-MM-dd" (UTC) of the last claimed daily gift
        public Dictionary<string, Dictionary<string, string>> Social = new Dictionary<string, Dictionary<string, string>>();
        public bool HasSetPassword => PasswordHash != null;
        public string SocialId(string key) => Social.TryGetValue(key, out var d) && d.TryGetValue("id", out var v) ? v : null;
    }
    public class Token : Row { public string Access, Refresh; public int UserId; public DateTime AccessExpires, RefreshExpires; }
    public class Category : Row
    {
        public string Name, Image, Description = "", TrendingDescription = "", TrendingLockDescription = "", AskDescription = "", AskLockDescription = "";
        public int Type = 1, Status = 1, MocashToUnlock, MocashTempToUnlock, TempHours = 24, CreateTextCost, CreatePhotoCost, CreateVideoCost, SpendCreate;
        public bool Locked, Free, VideoAds, Trending;
    }
    public class Option : Row { public string Text; public int Points; }
    public class Question : Row
    {
        public int CategoryId, CreatorId;
        public string Text = "", Description = "", Image, Video;
        public bool CommentType, Approved = true, Deleted;
        public List<Option> Answers = new List<Option>();
    }
    public class UserAnswer : Row { public int UserId, QuestionId, AnswerId; }
    public class Comment : Row { public int QuestionId, UserId; public string Text; }
    public class CommentVote : Row { public int CommentId, UserId; }
    public class Like : Row { public int QuestionId, UserId; }
    public class Favorite : Row { public int QuestionId, UserId; }
    public class Follow : Row { public int FollowerId, FolloweeId; }
    public class Report : Row { public string Kind; public int TargetId, UserId; public string Message; }   // Kind: question|comment|user
    public class MoCashTx : Row { public int UserId, Amount; public string TransactionId, Reason, Platform; }
    public class Unlock : Row { public int UserId, CategoryId; public DateTime? Expires; public string TransactionId, TransactionDetails; }
    public class Activity : Row { public int UserId, ActorId, Flag; public int? QuestionId; public string Text, Link; public bool Read; }
    public class Media : Row { public byte[] Bytes; public string ContentType, FileName; public string Path => "media/" + Id + "/" + FileName; }

    /// <summary>ActivityType order of the app (FeedController): QuestionCreated, Vote, Follow, Comment, Admin, Link.</summary>
    public static class Flag { public const int QuestionCreated = 0, Vote = 1, Follow = 2, Comment = 3, Admin = 4, Link = 5; }

    public class Store
    {
        public readonly List<User> Users = new List<User>();
        public readonly List<Token> Tokens = new List<Token>();
        public readonly List<Category> Categories = new List<Category>();
        public readonly List<Question> Questions = new List<Question>();
        public readonly List<UserAnswer> UserAnswers = new List<UserAnswer>();
        public readonly List<Comment> Comments = new List<Comment>();
        public readonly List<CommentVote> CommentVotes = new List<CommentVote>();
        public readonly List<Like> Likes = new List<Like>();
        public readonly List<Favorite> Favorites = new List<Favorite>();
        public readonly List<Follow> Follows = new List<Follow>();
        public readonly List<Report> Reports = new List<Report>();
        public readonly List<MoCashTx> MoCash = new List<MoCashTx>();
        public readonly List<Unlock> Unlocks = new List<Unlock>();
        public readonly List<Activity> Activities = new List<Activity>();
        public readonly List<Media> MediaFiles = new List<Media>();
        int nextOptionId = 1;

        // Settings (seed.json "settings"; these are the defaults).
        public int WelcomeMocash = 100, DailyGift = 50, LikeReward = 5, CommentReward = 5, TokenSeconds = 3600, RefreshDays = 30, DefaultPerPage = 10;
        public string MinAppVersion = "";
        public JsonArray Promotions = new JsonArray();
        public int PlaceholderImageId;

        public static readonly byte[] PlaceholderPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>Every read or write of the store holds this lock (the server serves one request at a time).</summary>
        public readonly object Sync = new object();

        public T Add<T>(List<T> list, T row) where T : Row
        {
            row.Id = list.Count == 0 ? 1 : list.Max(r => r.Id) + 1;
            list.Add(row);
            return row;
        }

        // ---- seed ----
        /// <summary>Loads the seed from <paramref name="seedPath"/>, or from the copy built into the assembly when that file is missing.</summary>
        public static Store Load(string seedPath)
        {
            var s = new Store();
            s.PlaceholderImageId = s.AddMedia(PlaceholderPng, "image/png", "placeholder.png").Id;
            string text;
            if (seedPath != null && File.Exists(seedPath)) text = File.ReadAllText(seedPath);
            else using (var r = new StreamReader(typeof(Store).Assembly.GetManifestResourceStream("seed.json"))) text = r.ReadToEnd();
            var root = JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
            if (root["settings"] is JsonObject st)
            {
                int I(string k, int d) => st[k] != null ? (int)st[k] : d;
                s.WelcomeMocash = I("welcome_mocash", s.WelcomeMocash); s.DailyGift = I("daily_gift", s.DailyGift);
                s.LikeReward = I("like_reward", s.LikeReward); s.CommentReward = I("comment_reward", s.CommentReward);
                s.TokenSeconds = I("token_seconds", s.TokenSeconds); s.RefreshDays = I("refresh_days", s.RefreshDays);
                s.DefaultPerPage = I("default_per_page", s.DefaultPerPage);
                if (st["promotions"] is JsonArray pr) s.Promotions = (JsonArray)pr.DeepClone();
            }
            foreach (var u in root["users"]?.AsArray() ?? new JsonArray())
            {
                var user = s.Add(s.Users, new User
                {
                    Email = (string)u["email"] ?? "", Username = (string)u["username"] ?? "", DisplayName = (string)u["display_name"] ?? "",
                    Gender = (string)u["gender"] ?? "", Mocash = (int?)u["mocash"] ?? 0, TutorialDone = true,
                });
                if (u["password"] != null) s.SetPassword(user, (string)u["password"]);
            }
            foreach (var c in root["categories"]?.AsArray() ?? new JsonArray())
            {
                string Str(string k) => (string)c[k] ?? "";
                int Int(string k) => (int?)c[k] ?? 0;
                bool Bool(string k) => (bool?)c[k] ?? false;
                var cat = s.Add(s.Categories, new Category
                {
                    Name = Str("category"), Type = (int?)c["type"] ?? 1, Status = (int?)c["status"] ?? 1,
                    MocashToUnlock = Int("mocash_to_unlock"), MocashTempToUnlock = Int("mocash_temp_to_unlock"), TempHours = (int?)c["temp_hours"] ?? 24,
                    CreateTextCost = Int("create_text_cost"), CreatePhotoCost = Int("create_photo_cost"), CreateVideoCost = Int("create_video_cost"),
                    SpendCreate = Int("spend_create_a_question"), Locked = Bool("is_locked"), Free = Bool("is_free"), VideoAds = Bool("is_video_ads"),
                    Trending = Bool("is_trending"), Description = Str("description"), TrendingDescription = Str("description_whats_trending"),
                    TrendingLockDescription = Str("lock_description_whats_trending"), AskDescription = Str("description_ask_question"),
                    AskLockDescription = Str("lock_description_ask_question"), Image = s.MediaPath(s.PlaceholderImageId),
                });
                foreach (var q in c["questions"]?.AsArray() ?? new JsonArray())
                {
                    var creator = s.Users.FirstOrDefault(u => u.Username == (string)q["created_by"]) ?? s.Users.FirstOrDefault();
                    var answers = (q["answers"]?.AsArray() ?? new JsonArray()).Select(a => ((string)a[0], (int)a[1]));
                    s.AddQuestion(cat.Id, creator?.Id ?? 0, (string)q["question"], (string)q["question"], answers, false,
                        (bool?)q["image"] == true ? s.MediaPath(s.PlaceholderImageId) : null, null);
                }
            }
            return s;
        }

        // ---- users and tokens ----
        public User UserById(int id) => Users.FirstOrDefault(u => u.Id == id && !u.Disabled);
        public User UserByLogin(string login) => Users.FirstOrDefault(u => !u.Disabled && login != "" &&
            (string.Equals(u.Email, login, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Username, login, StringComparison.OrdinalIgnoreCase)));
        public User UserBySocial(string key, string id) => string.IsNullOrEmpty(id) ? null : Users.FirstOrDefault(u => !u.Disabled && u.SocialId(key) == id);

        public void SetPassword(User u, string pw)
        {
            u.Salt = RandomToken(16);
            u.PasswordHash = Hash(u.Salt, pw);
        }
        public bool CheckPassword(User u, string pw) => u.PasswordHash != null && u.PasswordHash == Hash(u.Salt, pw ?? "");
        static string Hash(string salt, string pw) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + pw)));

        public static string RandomToken(int len) =>
            RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", len);

        public Token IssueToken(User u) => Add(Tokens, new Token
        {
            UserId = u.Id, Access = RandomToken(40), Refresh = RandomToken(40),
            AccessExpires = DateTime.UtcNow.AddSeconds(TokenSeconds), RefreshExpires = DateTime.UtcNow.AddDays(RefreshDays),
        });

        public User UserByAccessToken(string access)
        {
            var t = string.IsNullOrEmpty(access) ? null : Tokens.FirstOrDefault(x => x.Access == access);
            return t == null || t.AccessExpires < DateTime.UtcNow ? null : UserById(t.UserId);
        }

        public User NewUser(string email, string username, string gender, string birthday, string displayName)
        {
            var name = UniqueUsername(string.IsNullOrWhiteSpace(username) ? (email ?? "").Split('@')[0] : username.Trim());
            return Add(Users, new User
            {
                Email = email ?? "", Username = name, DisplayName = (displayName ?? "").Trim(),
                Gender = NormGender(gender), Birthday = NormBirthday(birthday) ?? "", WelcomeMocash = WelcomeMocash,
            });
        }
        string UniqueUsername(string name)
        {
            if (name == "") name = "user";
            var n = name;
            for (int i = 2; Users.Any(u => string.Equals(u.Username, n, StringComparison.OrdinalIgnoreCase)); i++) n = name + i;
            return n;
        }

        public static string NormGender(string g)
        {
            switch ((g ?? "").Trim().ToLowerInvariant())
            {
                case "male": case "m": case "1": return "Male";
                case "female": case "f": case "0": return "Female";
                default: return (g ?? "").Trim();
            }
        }
        /// <summary>"M/D/YYYY", "MM/DD/YYYY" or "YYYY-MM-DD" → "MM/DD/YYYY"; "" → ""; anything else → null.</summary>
        public static string NormBirthday(string b)
        {
            b = (b ?? "").Trim();
            if (b == "") return "";
            string[] p = b.Split('/');
            if (p.Length != 3) { p = b.Split('-'); if (p.Length == 3) p = new[] { p[1], p[2], p[0] }; }
            if (p.Length == 3 && int.TryParse(p[0], out int m) && int.TryParse(p[1], out int d) && int.TryParse(p[2], out int y)
                && y > 1900 && y < 3000 && m >= 1 && m <= 12 && d >= 1 && d <= DateTime.DaysInMonth(y, m))
                return $"{m:00}/{d:00}/{y:0000}";
            return null;
        }

        // ---- MoCash ----
        public MoCashTx Credit(User u, int amount, string reason, string transactionId = "0", string platform = null)
        {
            u.Mocash += amount;
            u.UpdatedAt = DateTime.UtcNow;
            return Add(MoCash, new MoCashTx { UserId = u.Id, Amount = amount, Reason = reason, TransactionId = transactionId ?? "0", Platform = platform });
        }

        // ---- categories ----
        public Category CategoryById(int id) => Categories.FirstOrDefault(c => c.Id == id);
        public Unlock ActiveUnlock(User u, Category c) => u == null ? null : Unlocks.LastOrDefault(x =>
            x.UserId == u.Id && x.CategoryId == c.Id && (x.Expires == null || x.Expires > DateTime.UtcNow));
        public bool IsLocked(Category c, User u) => c.Locked && !c.Free && ActiveUnlock(u, c) == null;
        /// <summary>The user's free video questions left in the category: the seed's is_free (true = 1) less the video questions made there.</summary>
        public int FreeVideos(Category c, User u) => Math.Max(0, (c.Free ? 1 : 0) - Questions.Count(q => q.CreatorId == u?.Id && q.CategoryId == c.Id && q.Video != null));

        // ---- questions ----
        public Question QuestionById(int id) => Questions.FirstOrDefault(q => q.Id == id && !q.Deleted);
        public Question AddQuestion(int categoryId, int creatorId, string text, string description, IEnumerable<(string, int)> answers,
            bool commentType, string image, string video)
        {
            var q = Add(Questions, new Question
            {
                CategoryId = categoryId, CreatorId = creatorId, Text = text ?? "", Description = description ?? text ?? "",
                CommentType = commentType, Image = image, Video = video,
            });
            foreach (var (a, p) in answers) q.Answers.Add(new Option { Id = nextOptionId++, Text = a, Points = p });
            return q;
        }

        public Media AddMedia(byte[] bytes, string contentType, string fileName) =>
            Add(MediaFiles, new Media { Bytes = bytes, ContentType = contentType, FileName = SafeName(fileName) });
        public string MediaPath(int id) => MediaFiles.First(m => m.Id == id).Path;
        static string SafeName(string n)
        {
            n = System.IO.Path.GetFileName((n ?? "").Replace('\\', '/'));
            n = new string(n.Where(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == '-' || ch == '_').ToArray());
            return n == "" ? "file.dat" : n;
        }

        /// <summary>Per-answer totals and percentages over every stored answer of the question.</summary>
        public List<(Option opt, int total, double percent)> Stats(Question q)
        {
            var all = UserAnswers.Where(a => a.QuestionId == q.Id).ToList();
            return q.Answers.Select(o =>
            {
                int t = all.Count(a => a.AnswerId == o.Id);
                return (o, t, all.Count == 0 ? 0.0 : Math.Round(t * 100.0 / all.Count, 2));
            }).ToList();
        }

        public void Notify(int userId, User actor, int flag, string text, int? questionId = null, string link = null)
        {
            if (actor != null && userId == actor.Id) return;
            Add(Activities, new Activity { UserId = userId, ActorId = actor?.Id ?? 0, Flag = flag, Text = text, QuestionId = questionId, Link = link });
        }

        public bool IsFollowing(User viewer, User target) =>
            viewer != null && target != null && Follows.Any(f => f.FollowerId == viewer.Id && f.FolloweeId == target.Id);
    }
}
