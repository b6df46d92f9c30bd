// The backend replacement server (a stand-in for the real Ask Steve backend): one handler per route of API.md 1.10.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using static ApiServer.Views;

namespace ApiServer
{
    public static class Routes
    {
        /// <summary>"METHOD path" → handler. Extra trailing segments become <see cref="Ctx.Args"/> (API.md 1.9.9).</summary>
        public static readonly Dictionary<string, Func<Ctx, JsonNode>> Table = new Dictionary<string, Func<Ctx, JsonNode>>
        {
            // accounts and tokens
            ["POST register"] = Register,
            ["POST login"] = Login,
            ["POST facebook"] = Facebook,
            ["POST twitter"] = Twitter,
            ["POST oauth/access_token"] = RefreshToken,
            ["POST change/password"] = ChangePassword,
            ["POST account/password/reset"] = PasswordReset,
            ["POST account/merge/generate"] = MergeAccount,
            ["POST app/version"] = AppVersion,
            ["GET app/version"] = AppVersion,
            ["POST iap/validate"] = ReceiptValidation,
            // profile
            ["GET user"] = Profile,
            ["POST user/edit/profile"] = UpdateProfile,
            ["POST user/edit/display-name"] = UpdateDisplayName,
            ["POST user/edit/default-profile-image"] = UploadProfileImage,
            ["POST shoutout"] = Shoutout,
            ["POST tutorial"] = Tutorial,
            ["POST tutorial/reset"] = TutorialReset,
            // people
            ["GET user/facebook/friends"] = FacebookFriends,
            ["POST facebook/check"] = FacebookCheck,
            ["POST user/follow"] = FollowUser,
            ["POST user/unfollow"] = UnfollowUser,
            ["GET user/followers"] = Followers,
            ["GET user/following"] = Following,
            ["POST user/search"] = SearchUsers,
            ["GET user/random"] = RandomUsers,
            ["POST user/report/user"] = ReportUser,
            // MoCash and categories
            ["POST user/mocash"] = AddMoCash,
            ["GET daily/gift"] = DailyGift,
            ["GET initial/mocash"] = InitialMoCash,
            ["GET categories"] = CategoryList,
            ["POST user/unlock/category"] = UnlockCategory,
            ["POST category/lock"] = LockCategory,
            ["POST ads-image"] = AdsImage,
            // questions and answers
            ["GET question/category"] = QuestionForCategory,
            ["POST question"] = QuestionById,
            ["POST question/answer"] = AnswerQuestion,
            ["POST question/stats"] = QuestionStats,
            ["POST answers/store"] = AnswersStore,
            ["GET user/questions"] = UserQuestions,
            ["GET user/question/created"] = CreatedQuestions,
            ["GET user/question/answered"] = AnsweredQuestions,
            ["POST user/add/question"] = AddQuestion,
            ["POST user/add/question/image"] = AddImageQuestion,
            ["POST user/add/question/video"] = AddVideoQuestion,
            ["POST user/add/question/comment"] = AddCommentQuestion,
            ["POST user/edit/question"] = EditQuestion,
            ["POST user/edit/question/comment-type"] = EditQuestionCommentType,
            ["POST user/edit/question/answer"] = EditAnswer,
            ["POST user/delete/question"] = DeleteQuestion,
            // likes, favourites, comments, reports
            ["POST user/vote/question"] = LikeQuestion,
            ["POST user/favorite-question"] = FavoriteQuestion,
            ["GET user/favorite-question"] = FavoriteList,
            ["POST user/delete/favorite-question"] = UnfavoriteQuestion,
            ["POST user/question/comment"] = CommentQuestion,
            ["GET user/question/comment"] = CommentList,
            ["POST user/vote/comment"] = VoteComment,
            ["POST user/report/question"] = ReportQuestion,
            ["POST user/report/comment"] = ReportComment,
            // activity feed
            ["GET user/activity"] = ActivityList,
            ["POST user/activity/read"] = ActivityRead,
        };

        public static Func<Ctx, JsonNode> Find(string method, string[] segs, out string[] args)
        {
            for (int n = segs.Length; n >= 1; n--)
                if (Table.TryGetValue(method + " " + string.Join("/", segs.Take(n)), out var h)) { args = segs.Skip(n).ToArray(); return h; }
            args = new string[0];
            return null;
        }

        static JsonObject Msg(string m) => new JsonObject { ["message"] = m };
        static ApiException Fail(string m, int status = 200, int code = 400) => new ApiException(m, status, code);

        // ================= accounts and tokens =================

        /// E1/E2: {message} for User.SignUpViaEmail plus the tokens RequestRegisterController reads.
        static JsonNode Register(Ctx c)
        {
            string email = c.Req("email"), username = c.Req("username"), password = c.P("password") ?? "";
            if (!email.Contains('@')) throw Fail("The email must be a valid email address.");
            if (password == "") throw Fail("The password field is required.");
            if (c.S.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))) throw Fail("The email has already been taken.");
            if (c.S.Users.Any(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase))) throw Fail("The username has already been taken.");
            string birthday = Store.NormBirthday(c.P("birthday"));
            if (birthday == null) throw Fail("The birthday must be a date (MM/DD/YYYY).");
            var u2 = c.S.NewUser(email, username, c.P("gender"), birthday, c.P("display_name") ?? username);
            c.S.SetPassword(u2, password);
            var o = Tokens(c.S.IssueToken(u2));
            o["message"] = "Registration successful! You can now log in.";
            o["user_id"] = S(u2.Id);
            return o;
        }

        /// E3: expires_in as a string (User._Login converts value.str).
        static JsonNode Login(Ctx c)
        {
            var u = c.S.UserByLogin(c.Req("email"));
            if (u == null || !c.S.CheckPassword(u, c.P("password"))) throw Fail("Invalid email or password.");
            return Tokens(c.S.IssueToken(u), expiresAsString: true);
        }

        /// E6: log in (or sign up) with the Facebook identity the app sends; {message, other_user_id} when linking an id owned by another account.
        static JsonNode Facebook(Ctx c)
        {
            string fbId = c.Req("facebook_id"), current = c.P("current_logged_in_user_id");
            string first = c.P("first_name") ?? "", last = c.P("last_name") ?? "", email = c.P("email") ?? "";
            var owner = c.S.UserBySocial("facebook", fbId);
            User u;
            if (!string.IsNullOrEmpty(current))
            {
                u = int.TryParse(current, out int cid) ? c.S.UserById(cid) : null;
                if (u == null) throw Fail("User not found.");
                if (owner != null && owner.Id != u.Id)
                    return new JsonObject { ["message"] = "This Facebook account is already linked to another Ask Steve account.", ["other_user_id"] = S(owner.Id) };
            }
            else u = owner ?? (email.Contains('@') ? c.S.UserByLogin(email) : null)
                     ?? c.S.NewUser(email, c.P("username") is string n && !n.Contains('@') ? n : null, c.P("gender"), Store.NormBirthday(c.P("birthday")), (first + " " + last).Trim());
            u.Social["facebook"] = new Dictionary<string, string>
            {
                ["id"] = fbId, ["first_name"] = first, ["last_name"] = last, ["name"] = (first + " " + last).Trim(), ["email"] = email,
                ["gender"] = c.P("gender") ?? "", ["birthday"] = c.P("birthday") ?? "", ["picture"] = "",
            };
            u.UpdatedAt = DateTime.UtcNow;
            return Tokens(c.S.IssueToken(u));
        }

        /// E7: log in (or sign up) with the Twitter identity the app sends.
        static JsonNode Twitter(Ctx c)
        {
            string twId = c.Req("twitter_id"), first = c.P("first_name") ?? "", last = c.P("last_name") ?? "", name = c.P("username") ?? "";
            var u = c.S.UserBySocial("twitter", twId) ?? c.S.NewUser("", name, "", "", (first + " " + last).Trim());
            u.Social["twitter"] = new Dictionary<string, string> { ["id"] = twId, ["username"] = name, ["first_name"] = first, ["last_name"] = last };
            return Tokens(c.S.IssueToken(u));
        }

        /// E8/E9: a new token pair for a valid refresh token (the old pair stops working).
        static JsonNode RefreshToken(Ctx c)
        {
            string rt = c.P("refresh_token") ?? "", grant = c.P("grant_type") ?? "refresh_token";
            if (grant != "refresh_token") throw Fail("unsupported_grant_type");
            var t = c.S.Tokens.FirstOrDefault(x => x.Refresh == rt && rt != "");
            var u = t == null || t.RefreshExpires < DateTime.UtcNow ? null : c.S.UserById(t.UserId);
            if (u == null) throw Fail("The refresh token is invalid.", 200, 401);
            c.S.Tokens.Remove(t);
            return Tokens(c.S.IssueToken(u));
        }

        /// H1: {message} or {error}; the current password is checked once one is set.
        static JsonNode ChangePassword(Ctx c)
        {
            var u = c.Me;
            string np = c.P("new_password") ?? "", confirm = c.P("confirm_new_password") ?? "";
            if (u.HasSetPassword && !c.S.CheckPassword(u, c.P("current_password"))) throw Fail("The current password is incorrect.");
            if (np == "") throw Fail("The new password field is required.");
            if (np != confirm) throw Fail("The new password confirmation does not match.");
            c.S.SetPassword(u, np);
            return Msg("Your password has been changed.");
        }

        /// H17: answers with a message (no mail is sent); a missing e-mail is a 4xx so the form is released.
        static JsonNode PasswordReset(Ctx c)
        {
            var email = c.P("email");
            if (string.IsNullOrWhiteSpace(email)) throw new ApiException("Please enter your email address.", 422, 422, Msg("Please enter your email address."));
            return Msg("Sent!");
        }

        /// H20: the caller takes over the other account's social log-ins; the other account is disabled.
        static JsonNode MergeAccount(Ctx c)
        {
            var u = c.Me;
            int otherId = c.ReqId("user_id_to_be_disabled");
            var other = c.S.UserById(otherId);
            if (other == null || other.Id == u.Id) throw Fail("User not found.", 404, 404);
            foreach (var kv in other.Social) u.Social[kv.Key] = kv.Value;
            other.Social.Clear();
            other.Disabled = true;
            c.S.Tokens.RemoveAll(t => t.UserId == other.Id);
            return Msg("The accounts have been merged.");
        }

        /// M1 (invented path): refuses an app version older than the server's minimum.
        static JsonNode AppVersion(Ctx c)
        {
            string v = c.P("app_version") ?? c.P("version") ?? "";
            string min = c.Server.MinAppVersion ?? "";
            if (min != "" && CompareVersions(v, min) < 0)
                throw new ApiException("Please update your app!", 200, 426, new JsonObject { ["min_version"] = min });
            return new JsonObject { ["message"] = "OK", ["app_version"] = v, ["platform"] = c.P("platform") ?? "", ["min_version"] = min };
        }
        public static int CompareVersions(string a, string b)
        {
            int[] P(string s) => (s ?? "").Split('.', '-', '_').Select(x => int.TryParse(new string(x.TakeWhile(char.IsDigit).ToArray()), out int i) ? i : 0).ToArray();
            int[] x = P(a), y = P(b);
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int d = (i < x.Length ? x[i] : 0).CompareTo(i < y.Length ? y[i] : 0);
                if (d != 0) return d;
            }
            return 0;
        }

        /// M2 (invented path): in-app purchase receipts are never accepted here.
        static JsonNode ReceiptValidation(Ctx c)
        {
            var u = c.Me;
            throw new ApiException("The receipt could not be validated.", 200, 402);
        }

        // ================= profile =================

        /// E4/E5/H4: own profile (mocash, welcome amount) or another user's (is_following).
        static JsonNode Profile(Ctx c)
        {
            var me = c.Me;
            var u = me;
            if (c.Arg(0) != null)
            {
                u = int.TryParse(c.Arg(0), out int id) ? c.S.UserById(id) : null;
                if (u == null) throw Fail("User not found.", 200, 404);
            }
            return Views.Profile(c, u, me);
        }

        /// E31: gender/birthday/display name and their visibilities.
        static JsonNode UpdateProfile(Ctx c)
        {
            var u = c.Me;
            if (c.P("gender") != null) u.Gender = Store.NormGender(c.P("gender"));
            if (c.P("birthday") != null) u.Birthday = Store.NormBirthday(c.P("birthday")) ?? throw Fail("The birthday must be a date (MM/DD/YYYY).");
            if (!string.IsNullOrWhiteSpace(c.P("display_name"))) u.DisplayName = c.P("display_name").Trim();
            u.GenderVisibility = c.Int("gender_visibility", u.GenderVisibility) == 0 ? 0 : 1;
            u.BirthdayVisibility = c.Int("birthday_visibility", u.BirthdayVisibility) == 0 ? 0 : 1;
            u.DisplayNameVisibility = c.Int("display_name_visibility", u.DisplayNameVisibility) == 0 ? 0 : 1;
            u.UpdatedAt = DateTime.UtcNow;
            var o = UserRef(c, u);
            o["display_name_visibility"] = u.DisplayNameVisibility;
            o["gender_visibility"] = u.GenderVisibility;
            o["birthday_visibility"] = u.BirthdayVisibility;
            return o;
        }

        /// H16: 2xx on success, 4xx on failure (the app reads only the status).
        static JsonNode UpdateDisplayName(Ctx c)
        {
            var u = c.Me;
            var name = (c.P("displayname") ?? c.P("display_name") ?? "").Trim();
            if (name == "") throw Fail("The display name field is required.", 422, 422);
            u.DisplayName = name;
            u.UpdatedAt = DateTime.UtcNow;
            return new JsonObject { ["message"] = "Display name updated.", ["display_name"] = name };
        }

        /// E27/E28: multipart file "image"; answers {default_profile_image: URL}; 4xx without a file.
        static JsonNode UploadProfileImage(Ctx c)
        {
            var u = c.Me;
            var f = c.File("image") ?? c.Form?.Files.FirstOrDefault(x => x.Length > 0);
            if (f == null) throw Fail("The image field is required.", 422, 422);
            var m = SaveUpload(c, f, c.P("image_filename"), "image");
            u.Picture = m.Path;
            u.UpdatedAt = DateTime.UtcNow;
            return new JsonObject { ["default_profile_image"] = c.Url(u.Picture), ["message"] = "Profile image updated." };
        }

        /// H18: status text, read back as the profile's shoutout.
        static JsonNode Shoutout(Ctx c)
        {
            var u = c.Me;
            u.Shoutout = (c.P("shoutout") ?? "").Replace("\\", "");
            u.UpdatedAt = DateTime.UtcNow;
            return new JsonObject { ["message"] = "Shoutout updated.", ["shoutout"] = u.Shoutout };
        }

        /// H2: tutorial step; ftue ≥ 2 finishes it (the profile's is_tutorial_done becomes 1).
        static JsonNode Tutorial(Ctx c)
        {
            var u = c.Me;
            u.Ftue = Math.Max(u.Ftue, c.Int("ftue"));
            if (u.Ftue >= 2) u.TutorialDone = true;
            return new JsonObject { ["message"] = "Tutorial progress saved.", ["ftue"] = u.Ftue, ["is_tutorial_done"] = u.TutorialDone ? 1 : 0 };
        }

        /// H3
        static JsonNode TutorialReset(Ctx c)
        {
            var u = c.Me;
            u.Ftue = 0;
            u.TutorialDone = false;
            return new JsonObject { ["message"] = "Tutorial reset.", ["ftue"] = 0, ["is_tutorial_done"] = 0 };
        }

        // ================= people =================

        static IEnumerable<string> IdList(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x != "");

        /// E29: ARR of the players whose Facebook id is in the path list; is_following is a boolean here.
        static JsonNode FacebookFriends(Ctx c)
        {
            var me = c.Me;
            var ids = IdList(string.Join(",", c.Args)).ToHashSet();
            return new JsonArray(c.S.Users.Where(u => !u.Disabled && u.Id != me.Id && ids.Contains(u.SocialId("facebook") ?? "")).Select(u =>
            {
                var o = UserRef(c, u);
                o["is_following"] = c.S.IsFollowing(me, u);
                o["facebook_id"] = u.SocialId("facebook");
                return (JsonNode)o;
            }).ToArray());
        }

        /// H15: ARR of UL items with socials as an object {"facebook":{"id":…}}.
        static JsonNode FacebookCheck(Ctx c)
        {
            var me = c.Me;
            var ids = IdList(c.P("facebook_ids")).ToHashSet();
            return new JsonArray(c.S.Users.Where(u => !u.Disabled && u.Id != me.Id && ids.Contains(u.SocialId("facebook") ?? "")).Select(u =>
            {
                var o = UserListItem(c, u, me);
                var fb = new JsonObject();
                foreach (var kv in u.Social["facebook"]) fb[kv.Key] = kv.Value;
                o["socials"] = new JsonObject { ["facebook"] = fb };
                return (JsonNode)o;
            }).ToArray());
        }

        static User Target(Ctx c, string key = "user_id")
        {
            var u = c.S.UserById(c.ReqId(key));
            return u ?? throw Fail("User not found.", 200, 404);
        }

        /// E12
        static JsonNode FollowUser(Ctx c)
        {
            var me = c.Me;
            var t = Target(c);
            if (t.Id == me.Id) throw Fail("You cannot follow yourself.");
            if (!c.S.IsFollowing(me, t))
            {
                c.S.Add(c.S.Follows, new Follow { FollowerId = me.Id, FolloweeId = t.Id });
                c.S.Notify(t.Id, me, Flag.Follow, me.DisplayName + " started following you.");
            }
            var o = UserRef(c, t);
            o["is_following"] = "1";
            return o;
        }

        /// E13
        static JsonNode UnfollowUser(Ctx c)
        {
            var me = c.Me;
            var t = Target(c);
            c.S.Follows.RemoveAll(f => f.FollowerId == me.Id && f.FolloweeId == t.Id);
            var o = UserRef(c, t);
            o["is_following"] = "0";
            return o;
        }

        /// E16/E17: path {per_page}[/{user_id}], ?page=
        static JsonNode FollowList(Ctx c, bool followers)
        {
            var me = c.Me;
            var who = me;
            if (c.Arg(1) != null) who = int.TryParse(c.Arg(1), out int id) ? c.S.UserById(id) : null;
            if (who == null) throw Fail("User not found.", 200, 404);
            var ids = followers ? c.S.Follows.Where(f => f.FolloweeId == who.Id).Select(f => f.FollowerId)
                                : c.S.Follows.Where(f => f.FollowerId == who.Id).Select(f => f.FolloweeId);
            var users = ids.Select(c.S.UserById).Where(u => u != null);
            return Page(c, users.Select(u => (JsonNode)UserListItem(c, u, me)), PerPageArg(c));
        }
        static JsonNode Followers(Ctx c) => FollowList(c, true);
        static JsonNode Following(Ctx c) => FollowList(c, false);
        static int PerPageArg(Ctx c) => int.TryParse(c.Arg(0), out int n) ? n : c.Int("per_page");

        /// E18: form page, per_page, search (username, display name or e-mail contains).
        static JsonNode SearchUsers(Ctx c)
        {
            var me = c.Me;
            var q = (c.P("search") ?? "").Trim();
            var users = c.S.Users.Where(u => !u.Disabled && u.Id != me.Id && (q == "" ||
                new[] { u.Username, u.DisplayName, u.Email }.Any(f => (f ?? "").Contains(q, StringComparison.OrdinalIgnoreCase))));
            return Page(c, users.Select(u => (JsonNode)UserListItem(c, u, me)), c.Int("per_page"));
        }

        /// E19: players the caller does not follow yet, in an order shuffled once per caller (stable across pages).
        static JsonNode RandomUsers(Ctx c)
        {
            var me = c.Me;
            var rnd = new Random(me.Id);
            var users = c.S.Users.Where(u => !u.Disabled && u.Id != me.Id && !c.S.IsFollowing(me, u)).OrderBy(u => u.Id).Select(u => (u, rnd.Next())).OrderBy(x => x.Item2).Select(x => x.u);
            return Page(c, users.Select(u => (JsonNode)UserListItem(c, u, me)), PerPageArg(c));
        }

        /// H10
        static JsonNode ReportUser(Ctx c)
        {
            var me = c.Me;
            var t = Target(c, "reported_user_id");
            var r = c.S.Add(c.S.Reports, new Report { Kind = "user", TargetId = t.Id, UserId = me.Id, Message = c.P("message") ?? "" });
            var o = Inserted(r, ("reported_user_id", S(t.Id)), ("user_id", S(me.Id)), ("message", r.Message));
            return o;
        }

        // ================= MoCash and categories =================

        /// E23: credits a positive amount; answers the amount credited (mocash as a number) and the new balance.
        static JsonNode AddMoCash(Ctx c)
        {
            var me = c.Me;
            if (!int.TryParse(c.P("mocash"), out int amount) || amount <= 0) throw Fail("The mocash must be a positive whole number.");
            var tx = c.S.Credit(me, amount, "credit", c.P("transaction_id") ?? "0", c.P("platform"));
            return new JsonObject
            {
                ["id"] = S(tx.Id), ["transaction_id"] = tx.TransactionId, ["user_id"] = S(me.Id), ["mocash"] = amount,
                ["updated_mocash"] = me.Mocash, ["created_at"] = D(tx.CreatedAt), ["updated_at"] = D(tx.UpdatedAt),
            };
        }

        /// H5: once per (UTC) day.
        static JsonNode DailyGift(Ctx c)
        {
            var me = c.Me;
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
            if (me.LastDailyGift == today) throw Fail("You have already claimed today's gift. Come back tomorrow!");
            me.LastDailyGift = today;
            c.S.Credit(me, c.S.DailyGift, "daily gift");
            return new JsonObject { ["awarded_mocash"] = c.S.DailyGift, ["updated_mocash"] = me.Mocash, ["message"] = "Daily gift claimed." };
        }

        /// H6: credits the welcome amount once (the profile's welcome_mocash_amount becomes 0).
        static JsonNode InitialMoCash(Ctx c)
        {
            var me = c.Me;
            int amount = me.WelcomeMocash;
            if (amount <= 0) throw Fail("The welcome CA$H has already been claimed.");
            me.WelcomeMocash = 0;
            c.S.Credit(me, amount, "welcome");
            return new JsonObject { ["message"] = "Welcome CA$H claimed.", ["awarded_mocash"] = amount, ["updated_mocash"] = me.Mocash };
        }

        /// M5 (invented path): "categories" → ARR; "categories/{per_page}?page=" → PAGE. Lock state is the caller's.
        static JsonNode CategoryList(Ctx c)
        {
            var me = c.MeOrNull;
            var items = c.S.Categories.Select(x => (JsonNode)Views.Category(c, x, me));
            return c.Arg(0) != null ? Page(c, items, PerPageArg(c)) : new JsonArray(items.ToArray());
        }

        /// E24: transaction_type "0" = temporary unlock paid in MoCash (mocash_temp_to_unlock), "1" = permanent unlock paid in MoCash
        /// (mocash_to_unlock, the pop-up's permanent button); code 100 when short. is_video_ads "1" = temporary unlock after an ad (free).
        static JsonNode UnlockCategory(Ctx c)
        {
            var me = c.Me;
            var cat = c.S.CategoryById(c.ReqId("category_id")) ?? throw Fail("Category not found.", 200, 404);
            bool ad = c.P("is_video_ads") == "1", perm = c.P("transaction_type") == "1";
            var current = c.S.ActiveUnlock(me, cat);
            if (c.S.IsLocked(cat, me) || (perm && current?.Expires != null))
            {
                DateTime? expires = perm ? (DateTime?)null : DateTime.UtcNow.AddHours(cat.TempHours);
                if (perm || !ad)
                {
                    int price = perm ? cat.MocashToUnlock : cat.MocashTempToUnlock;
                    if (me.Mocash < price) throw Fail("You don't have enough CA$H to unlock " + cat.Name + ".", 200, 100);
                    if (price > 0) c.S.Credit(me, -price, "unlock category " + cat.Id);
                }
                c.S.Add(c.S.Unlocks, new Unlock
                {
                    UserId = me.Id, CategoryId = cat.Id, Expires = expires,
                    TransactionId = c.P("transaction_id") ?? "0", TransactionDetails = c.P("transaction_details") ?? "",
                });
            }
            var o = Views.Category(c, cat, me);
            o["user_mocash"] = me.Mocash;
            return o;
        }

        /// H8: drops expired temporary unlocks of the category; answers its lock state.
        static JsonNode LockCategory(Ctx c)
        {
            var me = c.Me;
            var cat = c.S.CategoryById(c.ReqId("category_id")) ?? throw Fail("Category not found.", 200, 404);
            c.S.Unlocks.RemoveAll(x => x.UserId == me.Id && x.CategoryId == cat.Id && x.Expires != null && x.Expires <= DateTime.UtcNow);
            return Views.Category(c, cat, me);
        }

        /// H7: the seed's promotions for the trigger, else {error}.
        static JsonNode AdsImage(Ctx c)
        {
            var me = c.Me;
            int trigger = c.Int("triggers");
            var p = c.S.Promotions.OfType<JsonObject>().FirstOrDefault(x => x["triggers"] == null || (int)x["triggers"] == trigger);
            if (p == null) throw Fail("No ads available.");
            return new JsonObject { ["image"] = c.Url((string)p["image"]) ?? "", ["title"] = (string)p["title"] ?? "", ["link"] = (string)p["link"] ?? "" };
        }

        // ================= questions and answers =================

        static Question Q(Ctx c, string key = "question_id") => c.S.QuestionById(c.ReqId(key)) ?? throw Fail("Question not found.", 200, 404);
        static Question OwnQ(Ctx c, User me, int status = 200)
        {
            var q = c.S.QuestionById(c.ReqId("question_id")) ?? throw Fail("Question not found.", status == 200 ? 200 : 404, 404);
            if (q.CreatorId != me.Id) throw Fail("You can only change your own questions.", status == 200 ? 200 : 403, 403);
            return q;
        }

        /// E14: ONE question object (QSEL): the first approved, unanswered question of the category not created by the caller.
        static JsonNode QuestionForCategory(Ctx c)
        {
            var me = c.Me;
            int id = int.TryParse(c.Arg(0) ?? c.P("category_id"), out int i) ? i : 0;
            var cat = c.S.CategoryById(id) ?? throw Fail("Category not found.", 200, 404);
            if (c.S.IsLocked(cat, me)) throw Fail(cat.Name + " is locked. Unlock it to play.", 200, 403);
            var answered = c.S.UserAnswers.Where(a => a.UserId == me.Id).Select(a => a.QuestionId).ToHashSet();
            var q = c.S.Questions.FirstOrDefault(x => x.CategoryId == cat.Id && !x.Deleted && x.Approved && !x.CommentType
                && x.Answers.Count > 0 && x.CreatorId != me.Id && !answered.Contains(x.Id));
            if (q == null) throw Fail("You have answered every question in " + cat.Name + ". Check back soon for more!", 200, 404);
            return Question(c, q, me, selCategory: true);
        }

        /// H19 (baseURL + "/question", deep link): one question by id ("<id>,<hash>" accepted); is_favorite as 0/1; missing → 404 (the app reads only w.error).
        static JsonNode QuestionById(Ctx c)
        {
            var me = c.Me;
            var q = c.S.QuestionById(c.Arg(0) != null && int.TryParse(c.Arg(0), out int a) ? a : c.ReqId("id")) ?? throw Fail("Question not found.", 404, 404);
            return Question(c, q, me, numFlags: true);
        }

        /// E43: records the answer (once per user and question) and answers AR computed from all stored answers.
        /// mocash_bonus = the chosen answer's points when it is (one of) the most chosen, credited to the user.
        static JsonNode AnswerQuestion(Ctx c)
        {
            var me = c.Me;
            var q = Q(c);
            var cat = c.S.CategoryById(q.CategoryId);
            int answerId = c.ReqId("answer_id");
            var opt = q.Answers.FirstOrDefault(a => a.Id == answerId) ?? throw Fail("That answer does not belong to this question.");
            var prev = c.S.UserAnswers.FirstOrDefault(a => a.UserId == me.Id && a.QuestionId == q.Id);
            int bonus = 0;
            if (prev == null)
            {
                if (cat != null && c.S.IsLocked(cat, me)) throw Fail(cat.Name + " is locked. Unlock it to play.", 200, 403);
                prev = c.S.Add(c.S.UserAnswers, new UserAnswer { UserId = me.Id, QuestionId = q.Id, AnswerId = opt.Id });
                var st = c.S.Stats(q);
                if (st.First(s => s.opt.Id == opt.Id).total == st.Max(s => s.total) && opt.Points > 0)
                {
                    bonus = opt.Points;
                    c.S.Credit(me, bonus, "answer bonus " + q.Id);
                }
            }
            var stats = c.S.Stats(q);
            var mine = stats.First(s => s.opt.Id == prev.AnswerId);
            return new JsonObject
            {
                ["question_id"] = S(q.Id), ["total"] = stats.Sum(s => s.total), ["statistics"] = Statistics(c, q),
                ["user_has_answered"] = new JsonArray(Stat(mine.opt, mine.total, mine.percent)),
                ["mocash_bonus"] = bonus, ["user_mocash"] = me.Mocash,
            };
        }

        /// H21 (foreign code): the statistics under "data".
        static JsonNode QuestionStats(Ctx c)
        {
            var me = c.Me;
            var q = Q(c);
            return new JsonObject { ["question_id"] = S(q.Id), ["total"] = c.S.Stats(q).Sum(s => s.total), ["data"] = Statistics(c, q), ["statistics"] = Statistics(c, q) };
        }

        /// H22 (foreign code): records option_number (1-based); data[0] = index of the most chosen option, data[1..4] empty texts.
        static JsonNode AnswersStore(Ctx c)
        {
            var me = c.Me;
            var q = Q(c);
            int n = c.Int("option_number");
            if (n < 1 || n > q.Answers.Count) throw Fail("Invalid option number.");
            if (!c.S.UserAnswers.Any(a => a.UserId == me.Id && a.QuestionId == q.Id))
                c.S.Add(c.S.UserAnswers, new UserAnswer { UserId = me.Id, QuestionId = q.Id, AnswerId = q.Answers[n - 1].Id });
            var st = c.S.Stats(q);
            int best = st.FindIndex(s => s.total == st.Max(x => x.total));
            return new JsonObject { ["data"] = new JsonArray(S(best), "", "", "", "") };
        }

        /// E42: ARR of the caller's own questions (optionally /{category_id}).
        static JsonNode UserQuestions(Ctx c)
        {
            var me = c.Me;
            int cat = int.TryParse(c.Arg(0), out int x) ? x : 0;
            return new JsonArray(c.S.Questions.Where(q => q.CreatorId == me.Id && !q.Deleted && (cat == 0 || q.CategoryId == cat))
                .Select(q => (JsonNode)Question(c, q, me)).ToArray());
        }

        static User ListOwner(Ctx c, User me)
        {
            if (c.Arg(1) == null) return me;
            return (int.TryParse(c.Arg(1), out int id) ? c.S.UserById(id) : null) ?? throw Fail("User not found.", 200, 404);
        }

        /// E25: path {per_page}[/{user_id}]; newest first; includes is_approved.
        static JsonNode CreatedQuestions(Ctx c)
        {
            var me = c.Me;
            var who = ListOwner(c, me);
            var qs = c.S.Questions.Where(q => q.CreatorId == who.Id && !q.Deleted).OrderByDescending(q => q.Id);
            return Page(c, qs.Select(q => (JsonNode)Question(c, q, me)), PerPageArg(c));
        }

        /// E26: path {per_page}[/{user_id}]; most recently answered first.
        static JsonNode AnsweredQuestions(Ctx c)
        {
            var me = c.Me;
            var who = ListOwner(c, me);
            var qs = c.S.UserAnswers.Where(a => a.UserId == who.Id).OrderByDescending(a => a.Id)
                .Select(a => c.S.QuestionById(a.QuestionId)).Where(q => q != null);
            return Page(c, qs.Select(q => (JsonNode)Question(c, q, me)), PerPageArg(c));
        }

        static Media SaveUpload(Ctx c, IFormFile f, string name, string kind)
        {
            using var ms = new MemoryStream();
            f.CopyTo(ms);
            var bytes = ms.ToArray();
            string type = f.ContentType;
            if (string.IsNullOrEmpty(type) || type == "application/octet-stream") type = Sniff(bytes) ?? (kind == "video" ? "video/mp4" : "application/octet-stream");
            string file = !string.IsNullOrEmpty(name) ? name : f.FileName;
            if (string.IsNullOrEmpty(Path.GetExtension(file ?? "")) || file == "file.dat")
                file = kind + "." + (type.Contains('/') ? type.Substring(type.IndexOf('/') + 1).Replace("jpeg", "jpg") : "dat");
            return c.S.AddMedia(bytes, type, file);
        }
        static string Sniff(byte[] b)
        {
            if (b.Length > 4 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return "image/png";
            if (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8) return "image/jpeg";
            if (b.Length > 12 && b[4] == 'f' && b[5] == 't' && b[6] == 'y' && b[7] == 'p') return "video/mp4";
            return null;
        }

        /// The media of a question request: files "image"/"video" (a binary part named "video" that holds an image counts as the image),
        /// or URLs sent as text (kept as they are).
        static (string image, string video) Media(Ctx c, string image = null, string video = null)
        {
            foreach (var key in new[] { "image", "video" })
            {
                var f = c.File(key);
                if (f != null)
                {
                    var m = SaveUpload(c, f, c.P(key + "_filename") ?? c.P("filename"), key);
                    if (m.ContentType.StartsWith("image/")) image = m.Path; else video = m.Path;
                }
                else if (c.P(key) is string url && url.StartsWith("http"))
                {
                    if (key == "image") image = url; else video = url;
                }
            }
            return (image, video);
        }

        static List<(string, int)> AnswersFromForm(Ctx c)
        {
            var list = new List<(string, int)>();
            for (int i = 1; i <= 4; i++)
            {
                var a = (c.P("answer_" + i) ?? "").Trim();
                if (a != "") list.Add((a, c.Int("points_" + i, 10)));
            }
            return list;
        }

        /// E37–E40: charges the category's text/photo cost (code 100 when short; a video question costs no CA$H), stores it and tells the followers.
        static JsonObject CreateQuestion(Ctx c, bool? commentType, string mediaKind)
        {
            var me = c.Me;
            string text = (c.P("question") ?? c.P("description") ?? "").Trim();
            if (text == "") throw Fail("The question field is required.");
            var cat = c.S.CategoryById(c.ReqId("category_id")) ?? throw Fail("Category not found.", 200, 404);
            var answers = AnswersFromForm(c);
            bool isComment = commentType ?? answers.Count == 0;
            if (!isComment && answers.Count < 2) throw Fail("Please give at least two answers.");
            var (image, video) = Media(c);
            string kind = mediaKind ?? (video != null ? "video" : image != null ? "image" : "text");
            if (kind == "image" && image == null) throw Fail("The image field is required.");
            if (kind == "video" && video == null) throw Fail("The video field is required.");
            int cost = kind == "video" ? 0 : kind == "image" ? cat.CreatePhotoCost : cat.CreateTextCost;
            if (me.Mocash < cost)
                throw new ApiException("You don't have enough CA$H to ask this question.", 200, 100, new JsonObject { ["mocash_required"] = cost, ["user_mocash"] = me.Mocash });
            var q = c.S.AddQuestion(cat.Id, me.Id, text, c.P("description") ?? text, isComment ? new List<(string, int)>() : answers, isComment, image, video);
            if (cost > 0) c.S.Credit(me, -cost, "question " + q.Id);
            foreach (var f in c.S.Follows.Where(f => f.FolloweeId == me.Id).ToList())
                c.S.Notify(f.FollowerId, me, Flag.QuestionCreated, me.DisplayName + " asked a question.", q.Id);
            var o = Question(c, q, me, numFlags: true);
            o["user_mocash"] = me.Mocash;
            o["mocash_required"] = cost;
            o["message"] = "Your question has been created.";
            return o;
        }

        /// E37 (MiniJSON: id and flags may be numbers).
        static JsonNode AddQuestion(Ctx c) => CreateQuestion(c, null, null);
        /// E38 (id as a string).
        static JsonNode AddImageQuestion(Ctx c) { var o = CreateQuestion(c, null, "image"); o["id"] = o["id"].ToString(); return o; }
        /// E39 (id as a string).
        static JsonNode AddVideoQuestion(Ctx c) { var o = CreateQuestion(c, null, "video"); o["id"] = o["id"].ToString(); return o; }
        /// E40 (id as a number).
        static JsonNode AddCommentQuestion(Ctx c) { var o = CreateQuestion(c, true, null); o["id"] = int.Parse(o["id"].ToString()); return o; }

        static void ApplyEdit(Ctx c, Question q)
        {
            if (!string.IsNullOrWhiteSpace(c.P("question"))) q.Text = c.P("question").Trim();
            if (c.P("description") != null) q.Description = c.P("description");
            if (int.TryParse(c.P("category_id"), out int cid) && cid > 0)
                q.CategoryId = (c.S.CategoryById(cid) ?? throw Fail("Category not found.", 200, 404)).Id;
            var (image, video) = Media(c, q.Image, q.Video);
            q.Image = image; q.Video = video;
            q.UpdatedAt = DateTime.UtcNow;
        }

        /// E32 (id as a number).
        static JsonNode EditQuestion(Ctx c)
        {
            var me = c.Me;
            var q = OwnQ(c, me);
            ApplyEdit(c, q);
            return Question(c, q, me, numId: true, numFlags: true);
        }

        /// E33: also turns the question into a comment-type question (id as a string).
        static JsonNode EditQuestionCommentType(Ctx c)
        {
            var me = c.Me;
            var q = OwnQ(c, me);
            ApplyEdit(c, q);
            q.CommentType = c.P("is_comment_type") != "0";
            return Question(c, q, me, numFlags: true);
        }

        /// E41: AM of the changed answer.
        static JsonNode EditAnswer(Ctx c)
        {
            var me = c.Me;
            var q = OwnQ(c, me);
            int aid = c.ReqId("answer_id");
            var a = q.Answers.FirstOrDefault(x => x.Id == aid) ?? throw Fail("Answer not found.", 200, 404);
            if (!string.IsNullOrWhiteSpace(c.P("answer"))) a.Text = c.P("answer").Trim();
            a.Points = c.Int("points", a.Points);
            a.UpdatedAt = DateTime.UtcNow;
            return Answer(a);
        }

        /// E30/H12: {deleted:1}; failures are 4xx (H12 reads only the status).
        static JsonNode DeleteQuestion(Ctx c)
        {
            var me = c.Me;
            var q = OwnQ(c, me, 400);
            q.Deleted = true;
            c.S.Favorites.RemoveAll(f => f.QuestionId == q.Id);
            return new JsonObject { ["deleted"] = 1, ["message"] = "Your question has been deleted." };
        }

        // ================= likes, favourites, comments, reports =================

        /// E20 (LikeModel) and H9 ({message, cash}) in one answer; a second like is an error.
        static JsonNode LikeQuestion(Ctx c)
        {
            var me = c.Me;
            var q = Q(c);
            if (c.S.Likes.Any(l => l.UserId == me.Id && l.QuestionId == q.Id)) throw Fail("You have already liked this question.");
            var l = c.S.Add(c.S.Likes, new Like { QuestionId = q.Id, UserId = me.Id });
            if (c.S.LikeReward > 0) c.S.Credit(me, c.S.LikeReward, "like " + q.Id);
            c.S.Notify(q.CreatorId, me, Flag.Vote, me.DisplayName + " liked your question.", q.Id);
            var o = Inserted(l, ("question_id", S(q.Id)), ("user_id", S(me.Id)));
            o["message"] = "Liked.";
            o["cash"] = c.S.LikeReward;
            o["vote_count"] = c.S.Likes.Count(x => x.QuestionId == q.Id);
            return o;
        }

        /// E10: FavoriteModel with a string id (never 0); saving twice answers the same row.
        static JsonNode FavoriteQuestion(Ctx c)
        {
            var me = c.Me;
            var q = Q(c);
            var f = c.S.Favorites.FirstOrDefault(x => x.UserId == me.Id && x.QuestionId == q.Id) ?? c.S.Add(c.S.Favorites, new Favorite { QuestionId = q.Id, UserId = me.Id });
            return new JsonObject
            {
                ["id"] = S(f.Id), ["question_id"] = S(q.Id), ["user_id"] = S(me.Id), ["created_at"] = D(f.CreatedAt), ["updated_at"] = D(f.UpdatedAt),
            };
        }

        /// E11: path {per_page}?page=; newest first.
        static JsonNode FavoriteList(Ctx c)
        {
            var me = c.Me;
            var qs = c.S.Favorites.Where(f => f.UserId == me.Id).OrderByDescending(f => f.Id).Select(f => c.S.QuestionById(f.QuestionId)).Where(q => q != null);
            return Page(c, qs.Select(q => (JsonNode)Question(c, q, me)), PerPageArg(c));
        }

        /// H11: 4xx when the question was not saved.
        static JsonNode UnfavoriteQuestion(Ctx c)
        {
            var me = c.Me;
            int qid = c.ReqId("question_id");
            if (c.S.Favorites.RemoveAll(f => f.UserId == me.Id && f.QuestionId == qid) == 0) throw Fail("This question is not in your saved questions.", 404, 404);
            return Msg("The question has been removed from your saved questions.");
        }

        /// E35/H13: CommentModel with a numeric id, plus cash; failures are 4xx.
        static JsonNode CommentQuestion(Ctx c)
        {
            var me = c.Me;
            var q = c.S.QuestionById(c.ReqId("question_id")) ?? throw Fail("Question not found.", 404, 404);
            var text = (c.P("comment") ?? "").Trim();
            if (text == "") throw Fail("The comment field is required.", 422, 422);
            var cm = c.S.Add(c.S.Comments, new Comment { QuestionId = q.Id, UserId = me.Id, Text = text.Replace("\\", "") });
            if (c.S.CommentReward > 0) c.S.Credit(me, c.S.CommentReward, "comment " + cm.Id);
            c.S.Notify(q.CreatorId, me, Flag.Comment, me.DisplayName + " commented on your question.", q.Id);
            var o = Comment(c, cm, me, numId: true);
            o["cash"] = c.S.CommentReward;
            return o;
        }

        /// E36/H14: {comments:[…], data:[…]} oldest first, ids as strings.
        static JsonNode CommentList(Ctx c)
        {
            var me = c.Me;
            int qid = int.TryParse(c.Arg(0), out int a) ? a : c.ReqId("question_id");
            var q = c.S.QuestionById(qid) ?? throw Fail("Question not found.", 200, 404);
            var list = new JsonArray(c.S.Comments.Where(x => x.QuestionId == q.Id).OrderBy(x => x.Id).Select(x => (JsonNode)Comment(c, x, me)).ToArray());
            return new JsonObject { ["question_id"] = S(q.Id), ["comments"] = list, ["data"] = list.DeepClone() };
        }

        /// E34: VoteModel; voting twice is an error.
        static JsonNode VoteComment(Ctx c)
        {
            var me = c.Me;
            int cid = c.ReqId("comment_id");
            var cm = c.S.Comments.FirstOrDefault(x => x.Id == cid) ?? throw Fail("Comment not found.", 200, 404);
            if (c.S.CommentVotes.Any(v => v.CommentId == cm.Id && v.UserId == me.Id)) throw Fail("You have already voted for this comment.");
            var v = c.S.Add(c.S.CommentVotes, new CommentVote { CommentId = cm.Id, UserId = me.Id });
            var o = Inserted(v, ("comment_id", S(cm.Id)), ("user_id", S(me.Id)));
            o["vote_count"] = c.S.CommentVotes.Count(x => x.CommentId == cm.Id);
            return o;
        }

        /// E22
        static JsonNode ReportQuestion(Ctx c)
        {
            var me = c.Me;
            var q = Q(c);
            var r = c.S.Add(c.S.Reports, new Report { Kind = "question", TargetId = q.Id, UserId = me.Id, Message = c.P("message") ?? "" });
            var o = Inserted(r, ("question_id", S(q.Id)), ("user_id", S(me.Id)), ("message", r.Message));
            return o;
        }

        /// E21
        static JsonNode ReportComment(Ctx c)
        {
            var me = c.Me;
            int cid = c.ReqId("comment_id");
            var cm = c.S.Comments.FirstOrDefault(x => x.Id == cid) ?? throw Fail("Comment not found.", 200, 404);
            var r = c.S.Add(c.S.Reports, new Report { Kind = "comment", TargetId = cm.Id, UserId = me.Id, Message = c.P("message") ?? "" });
            return Inserted(r, ("comment_id", S(cm.Id)), ("user_id", S(me.Id)), ("message", r.Message));
        }

        // ================= activity feed (M3/M4, invented paths) =================

        /// "user/activity/{per_page}?page=": PAGE of the caller's activity entries, newest first.
        static JsonNode ActivityList(Ctx c)
        {
            var me = c.Me;
            var items = c.S.Activities.Where(a => a.UserId == me.Id).OrderByDescending(a => a.Id).Select(a => (JsonNode)ActivityItem(c, a, me));
            var page = Page(c, items, PerPageArg(c));
            page["unread"] = c.S.Activities.Count(a => a.UserId == me.Id && !a.Read);
            return page;
        }

        /// activity_id → has_read = 1.
        static JsonNode ActivityRead(Ctx c)
        {
            var me = c.Me;
            int id = c.Arg(0) != null && int.TryParse(c.Arg(0), out int x) ? x : c.ReqId("activity_id");
            var a = c.S.Activities.FirstOrDefault(y => y.Id == id && y.UserId == me.Id) ?? throw Fail("Activity not found.", 200, 404);
            a.Read = true;
            a.UpdatedAt = DateTime.UtcNow;
            return ActivityItem(c, a, me);
        }
    }
}
