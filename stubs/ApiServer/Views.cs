// The backend replacement server (a stand-in for the real Ask Steve backend): the JSON shapes the app's parsers read (API.md part 2).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public static class Views
    {
        public static string D(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss");
        public static string S(int i) => i.ToString();
        public static string S01(bool b) => b ? "1" : "0";

        /// <summary>Laravel-style page (PAGE in API.md 2.1); per_page ≤ 0 → default, page ≤ 0 → 1, last_page ≥ 1.</summary>
        public static JsonObject Page(Ctx c, IEnumerable<JsonNode> all, int perPage)
        {
            var items = all.ToList();
            if (perPage <= 0) perPage = c.S.DefaultPerPage;
            int page = Math.Max(1, c.Int("page", 1));
            int last = Math.Max(1, (items.Count + perPage - 1) / perPage);
            var slice = items.Skip((page - 1) * perPage).Take(perPage).ToList();
            // Laravel's LengthAwarePaginator returns null for "from" and "to" when a page has no
            // items, and also returns path, first/last/next/prev page URL and links keys. This
            // stub returns 0 for "from" and "to" in that case and leaves those other keys out.
            int from = slice.Count == 0 ? 0 : (page - 1) * perPage + 1;
            return new JsonObject
            {
                ["total"] = items.Count, ["per_page"] = perPage, ["current_page"] = page, ["last_page"] = last,
                ["from"] = from, ["to"] = slice.Count == 0 ? 0 : from + slice.Count - 1, ["data"] = new JsonArray(slice.ToArray()),
            };
        }

        /// <summary>A user as lists, comments and follow answers read it (UL, E12/E13, E19, E29, E35/E36, H14).</summary>
        public static JsonObject UserRef(Ctx c, User u, bool avatarFallback = false)
        {
            string pic = c.Url(u.Picture) ?? (avatarFallback ? c.Url(c.S.MediaPath(c.S.PlaceholderImageId)) : null);
            return new JsonObject
            {
                ["id"] = S(u.Id), ["email"] = u.Email, ["username"] = u.Username, ["display_name"] = u.DisplayName,
                ["gender"] = u.Gender, ["birthday"] = u.Birthday, ["default_profile_image"] = pic, ["shoutout"] = u.Shoutout ?? "",
                ["created_at"] = D(u.CreatedAt), ["updated_at"] = D(u.UpdatedAt),
            };
        }

        /// <summary>UL: a user in follower/following/search/random lists; is_following is "0"/"1" for the caller.</summary>
        public static JsonObject UserListItem(Ctx c, User u, User viewer)
        {
            var o = UserRef(c, u);
            o["is_following"] = S01(c.S.IsFollowing(viewer, u));
            o["mocash"] = S(u.Mocash);
            o["questions_answered_count"] = c.S.UserAnswers.Count(a => a.UserId == u.Id);
            o["questions_created_count"] = c.S.Questions.Count(q => q.CreatorId == u.Id && !q.Deleted);
            o["following_count"] = c.S.Follows.Count(f => f.FollowerId == u.Id);
            o["follower_count"] = c.S.Follows.Count(f => f.FolloweeId == u.Id);
            return o;
        }

        /// <summary>UP (User._GetProfile) and UP' (RequestUserProfileController) in one object; is_following only for others.</summary>
        public static JsonObject Profile(Ctx c, User u, User viewer)
        {
            bool own = viewer != null && viewer.Id == u.Id;
            var social = new JsonObject();
            var socials = new JsonArray();
            int i = 1;
            foreach (var kv in u.Social)
            {
                var d = new JsonObject();
                foreach (var f in kv.Value) d[f.Key] = f.Value;
                social[kv.Key] = d;
                socials.Add(new JsonObject { ["id"] = S(i++), ["social_key"] = kv.Key, ["social_value"] = u.SocialId(kv.Key) ?? "" });
            }
            var o = UserRef(c, u);
            o.Remove("created_at"); o.Remove("updated_at");
            o["has_set_password"] = S01(u.HasSetPassword);
            o["display_name_visibility"] = u.DisplayNameVisibility;
            o["gender_visibility"] = u.GenderVisibility;
            o["birthday_visibility"] = u.BirthdayVisibility;
            o["is_tutorial_done"] = u.TutorialDone ? 1 : 0;
            o["questions_answered_count"] = c.S.UserAnswers.Count(a => a.UserId == u.Id);
            o["questions_created_count"] = c.S.Questions.Count(q => q.CreatorId == u.Id && !q.Deleted);
            o["following_count"] = c.S.Follows.Count(f => f.FollowerId == u.Id);
            o["follower_count"] = c.S.Follows.Count(f => f.FolloweeId == u.Id);
            if (own)
            {
                o["mocash"] = S(u.Mocash);
                o["welcome_mocash_amount"] = u.WelcomeMocash;
            }
            else o["is_following"] = S01(c.S.IsFollowing(viewer, u));
            o["social"] = social;
            o["socials"] = socials;
            o["created_at"] = D(u.CreatedAt);
            o["updated_at"] = D(u.UpdatedAt);
            return o;
        }

        public static JsonObject Tokens(Token t, bool expiresAsString = false) => new JsonObject
        {
            ["access_token"] = t.Access, ["token_type"] = "Bearer",
            ["expires_in"] = expiresAsString ? (JsonNode)S(Seconds(t)) : Seconds(t),
            ["refresh_token"] = t.Refresh,
        };

        static int Seconds(Token t) => (int)Math.Round((t.AccessExpires - DateTime.UtcNow).TotalSeconds);

        /// <summary>"hh:mm:ss" (or "d.hh:mm:ss") that TimeSpan.Parse reads; a permanent unlock reads as ten years.</summary>
        public static string Remaining(TimeSpan t) => new TimeSpan(Math.Max(0, t.Ticks) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond).ToString("c");

        /// <summary>A category with every key any parser reads (CATs, CATfav, E24, CategoryModel's JSONable keys).
        /// <paramref name="selStyle"/> = E14 (type/status numbers and is_active = lock state).</summary>
        public static JsonObject Category(Ctx c, Category cat, User viewer, bool selStyle = false)
        {
            bool locked = c.S.IsLocked(cat, viewer);
            var un = c.S.ActiveUnlock(viewer, cat);
            string remaining = locked ? "00:00:00" : Remaining(un?.Expires != null ? un.Expires.Value - DateTime.UtcNow : TimeSpan.FromDays(3650));
            var o = new JsonObject
            {
                ["id"] = S(cat.Id), ["category"] = cat.Name,
                ["type"] = selStyle ? (JsonNode)cat.Type : S(cat.Type), ["status"] = selStyle ? (JsonNode)cat.Status : S(cat.Status),
                ["is_trending"] = cat.Trending ? 1 : 0,
                ["mocash_to_unlock"] = S(cat.MocashToUnlock), ["mocash_temp_to_unlock"] = S(cat.MocashTempToUnlock),
                ["spend_create_a_question"] = cat.SpendCreate,
                ["create_text_cost"] = S(cat.CreateTextCost), ["create_photo_cost"] = S(cat.CreatePhotoCost), ["create_video_cost"] = S(cat.CreateVideoCost),
                ["is_locked"] = S01(locked), ["is_free"] = S(c.S.FreeVideos(cat, viewer)), ["is_video_ads"] = S01(cat.VideoAds),
                ["temp_expiration"] = cat.TempHours + " hours", ["remaining_time"] = remaining,
                ["expiration"] = un?.Expires != null ? D(un.Expires.Value) : null,
                ["description"] = cat.Description, ["description_whats_trending"] = cat.TrendingDescription,
                ["lock_description_whats_trending"] = cat.TrendingLockDescription, ["description_ask_question"] = cat.AskDescription,
                ["lock_description_ask_question"] = cat.AskLockDescription,
                ["image"] = c.Url(cat.Image), ["created_at"] = D(cat.CreatedAt), ["updated_at"] = D(cat.UpdatedAt),
            };
            if (selStyle) o["is_active"] = S01(locked);
            return o;
        }

        /// <summary>An answer option: AL (id) and AM (answer_id) keys together.</summary>
        public static JsonObject Answer(Option a) => new JsonObject
        {
            ["id"] = S(a.Id), ["answer_id"] = S(a.Id), ["answer"] = a.Text, ["points"] = S(a.Points),
            ["created_at"] = D(a.CreatedAt), ["updated_at"] = D(a.UpdatedAt),
        };

        /// <summary>A question with the keys of QL/QSEL/Q2/E32–E40/H19 (text under both "description" and "question").
        /// <paramref name="numId"/>: id as a number (fresh inserts); <paramref name="numFlags"/>: is_comment_type/is_favorite/is_voted as 0/1 numbers
        /// (E32–E40, H19) instead of "0"/"1" and booleans (lists, E14).</summary>
        public static JsonObject Question(Ctx c, Question q, User viewer, bool numId = false, bool numFlags = false, bool selCategory = false)
        {
            var creator = c.S.Users.FirstOrDefault(u => u.Id == q.CreatorId);
            var cat = c.S.CategoryById(q.CategoryId);
            bool fav = viewer != null && c.S.Favorites.Any(f => f.UserId == viewer.Id && f.QuestionId == q.Id);
            bool voted = viewer != null && c.S.Likes.Any(l => l.UserId == viewer.Id && l.QuestionId == q.Id);
            string text = (q.Text ?? "").Replace("\\", "");
            return new JsonObject
            {
                ["id"] = numId ? (JsonNode)q.Id : S(q.Id),
                ["question"] = text, ["description"] = text,
                ["created_by_user_id"] = S(q.CreatorId), ["created_by_username"] = creator?.Username ?? "",
                ["created_by_display_name"] = creator?.DisplayName ?? "",
                ["default_profile_image"] = c.Url(creator?.Picture),
                ["category"] = cat == null ? null : Category(c, cat, viewer, selCategory),
                ["image"] = c.Url(q.Image), ["video"] = c.Url(q.Video),
                ["is_comment_type"] = numFlags ? (JsonNode)(q.CommentType ? 1 : 0) : S01(q.CommentType),
                ["is_favorite"] = numFlags ? (JsonNode)(fav ? 1 : 0) : fav,
                ["is_voted"] = numFlags ? (JsonNode)(voted ? 1 : 0) : voted,
                ["vote_count"] = c.S.Likes.Count(l => l.QuestionId == q.Id),
                ["comment_count"] = c.S.Comments.Count(x => x.QuestionId == q.Id),
                ["is_approved"] = S01(q.Approved),
                ["created_at"] = D(q.CreatedAt), ["updated_at"] = D(q.UpdatedAt),
                ["answers"] = new JsonArray(q.Answers.Select(a => (JsonNode)Answer(a)).ToArray()),
            };
        }

        /// <summary>ST items and totals of AR (E43): totals and percentages over all stored answers.</summary>
        public static JsonArray Statistics(Ctx c, Question q) => new JsonArray(c.S.Stats(q).Select(s => (JsonNode)Stat(s.opt, s.total, s.percent)).ToArray());
        public static JsonObject Stat(Option o, int total, double percent) => new JsonObject
        {
            ["answer_id"] = S(o.Id), ["answer"] = o.Text, ["points"] = S(o.Points), ["total"] = total, ["percent"] = percent,
        };

        /// <summary>A comment for E35/E36 (string id) and H14 (question_id, full user with a non-null picture).</summary>
        public static JsonObject Comment(Ctx c, Comment cm, User viewer, bool numId = false)
        {
            var u = c.S.Users.First(x => x.Id == cm.UserId);
            return new JsonObject
            {
                ["id"] = numId ? (JsonNode)cm.Id : S(cm.Id), ["question_id"] = S(cm.QuestionId), ["comment"] = cm.Text,
                ["vote_count"] = c.S.CommentVotes.Count(v => v.CommentId == cm.Id),
                ["is_voted"] = viewer != null && c.S.CommentVotes.Any(v => v.CommentId == cm.Id && v.UserId == viewer.Id),
                ["created_at"] = D(cm.CreatedAt), ["updated_at"] = D(cm.UpdatedAt), ["user"] = UserRef(c, u, avatarFallback: true),
            };
        }

        public static JsonObject ActivityItem(Ctx c, Activity a, User viewer)
        {
            var actor = c.S.Users.FirstOrDefault(u => u.Id == a.ActorId);
            var q = a.QuestionId.HasValue ? c.S.QuestionById(a.QuestionId.Value) : null;
            return new JsonObject
            {
                ["id"] = S(a.Id), ["flag"] = a.Flag, ["activity"] = a.Text, ["link"] = a.Link,
                ["has_read"] = a.Read ? 1 : 0,
                ["user"] = actor == null ? new JsonObject { ["id"] = "0", ["username"] = "Steve", ["display_name"] = "Steve", ["default_profile_image"] = null } : UserRef(c, actor),
                ["question"] = q == null ? null : Question(c, q, viewer),
                ["created_at"] = D(a.CreatedAt), ["updated_at"] = D(a.UpdatedAt),
            };
        }

        /// <summary>A freshly inserted row the way Laravel returns it: numeric id, foreign keys as strings.</summary>
        public static JsonObject Inserted(Row r, params (string key, JsonNode value)[] fields)
        {
            var o = new JsonObject { ["id"] = r.Id };
            foreach (var (k, v) in fields) o[k] = v;
            o["created_at"] = D(r.CreatedAt);
            o["updated_at"] = D(r.UpdatedAt);
            return o;
        }
    }
}
