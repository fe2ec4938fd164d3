/*
 * Wraps a Gemini API ServiceManager to fetch issues, convert them into the report's Issue objects,
 * write issues, custom fields and comments back, and resolve users. GetIssues(IssueFilter)
 * dispatches on the filter mode to a workspace, a server-side filter or a list of ids, and every
 * conversion strips workspace paths from item links and may raise OnIssueLoaded. UpdateIssueLinks
 * must run after conversion: it records which ids are in the report and rewrites the bare links to
 * in-report anchors or full item URLs. User lookups consult static in-memory dictionaries shared
 * by all instances, then GeminiCache, then the server.
 */
namespace EvraFen.Gemini
{
    using EvraFen.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Countersoft.Foundation.Commons.Entity;

    public class GeminiService
    {
        public const string DefaultGeminiAddress = "https://tracker.example";

        public const string DefaultGeminiSimpleAddress = "https://tracker-intranet.example";

        public const string DefaultGeminiIssueUrl = "https://tracker.example/workspace/0/item/";

        public const string DefaultGeminiSimpleIssueUrl = "https://tracker-intranet.example/workspace/0/item/";

        /// <summary>
        /// Process-wide cache shared by every instance, keyed by the exact string passed to
        /// GetUserId, which may be an email, username or full name, so several keys can point at
        /// one user id.
        /// </summary>
        private static readonly IDictionary<string, int> CachedUsersByName = new Dictionary<string, int>();

        /// <summary>
        /// Id-keyed caches filled by the GetUser* methods; they can hold null values, which still
        /// count as cached.
        /// </summary>
        private static readonly IDictionary<int, string> CachedEmailsByUserId = new Dictionary<int, string>();

        private static readonly IDictionary<int, string> CachedFirstnamesByUserId = new Dictionary<int, string>();

        private static readonly IDictionary<int, string> CachedLastnamesByUserId = new Dictionary<int, string>();

        /// <summary>
        /// Base address used to build absolute item URLs for each converted issue and for links to
        /// issues outside the report.
        /// </summary>
        private readonly string _geminiAddress;

        /// <summary>
        /// Ids present in the current report; set by UpdateIssueLinks and read by
        /// PopulateIssueLinkFromMatchEvaluator, so it is null until UpdateIssueLinks has run.
        /// </summary>
        private List<int> _availableIssues;

        public GeminiService()
            : this(DefaultGeminiAddress)
        {
        }

        public GeminiService(string geminiAddress)
        {
            _geminiAddress = geminiAddress;
            // Connection without user, password or API key.
            ServiceManager = new Countersoft.Gemini.Api.ServiceManager(geminiAddress);
        }

        public GeminiService(string user, string apiKey, bool isDomainUser)
            : this(DefaultGeminiAddress, user, apiKey, isDomainUser)
        {
        }

        /// <summary>
        /// Authenticates with user and API key; the password is passed on as an empty string.
        /// </summary>
        public GeminiService(string geminiAddress, string user, string apiKey, bool isDomainUser)
            : this(geminiAddress, user, string.Empty, apiKey, isDomainUser)
        {
        }

        public GeminiService(string geminiAddress, string user, string password, string apiKey, bool isDomainUser)
        {
            _geminiAddress = geminiAddress;
            ServiceManager = new Countersoft.Gemini.Api.ServiceManager(geminiAddress, user, password, apiKey, isDomainUser);
        }

        /// <summary>
        /// Raised with each converted Issue after all its fields and custom fields are set;
        /// GetIssue can suppress it.
        /// </summary>
        public event GeminiIssueEventHandler OnIssueLoaded;

        public Countersoft.Gemini.Api.ServiceManager ServiceManager { get; private set; }

        public Issue GetIssue(int issueId, bool invokeOnIssueLoaded = true)
        {
            // Load the issue first.
            var issueDto = LoadIssue(issueId);

            return ConvertToGeminiIssue(issueDto, invokeOnIssueLoaded);
        }

        /// <summary>
        /// Loads each id with its own server call in list order, so the result follows the input
        /// order and repeated ids yield repeated issues; each conversion raises OnIssueLoaded.
        /// </summary>
        public List<Issue> GetIssues(List<int> issueIds)
        {
            var geminiIssues = new List<Issue>();

            foreach (var issueId in issueIds)
            {
                // Load the issue first.
                var issueDto = LoadIssue(issueId);

                // Convert to Issue afterwards.
                var geminiIssue = ConvertToGeminiIssue(issueDto);

                geminiIssues.Add(geminiIssue);
            }

            return geminiIssues;
        }

        /// <summary>
        /// Workspace uses a saved workspace's filter, Project builds a server filter from this
        /// object's fields, List and Csv parse ids from text, and RoleIssuesFromProject gathers ids
        /// named in the RoleIssues field of the matched issues. Any other mode returns null rather
        /// than an empty list.
        /// </summary>
        public List<Issue> GetIssues(IssueFilter issueFilter)
        {
            switch (issueFilter.Mode)
            {
                case FilterMode.Workspace:
                {
                    // Workspace holds the workspace number as text; Convert.ToInt32 throws
                    // FormatException if it is not numeric, for instance the default empty string.
                    var workspaceNumber = Convert.ToInt32(issueFilter.Workspace);
                    return GetIssuesFromWorkspace(workspaceNumber);
                }

                case FilterMode.Project:
                {
                    // Load the issues from server first.
                    var issueDtos = LoadIssuesFromServer(issueFilter);

                    // Convert to Issues afterwards.
                    return ConvertToGeminiIssues(issueDtos);
                }

                case FilterMode.List:
                {
                    var issueIds = GetIssueNumbersFromList(issueFilter.IssueList);
                    return GetIssues(issueIds);
                }

                case FilterMode.Csv:
                {
                    var issueIds = GetIssueNumbersFromFile(issueFilter.CsvContent);
                    return GetIssues(issueIds);
                }

                case FilterMode.RoleIssuesFromProject:
                {
                    // Load the issues from server first.
                    var issueDtos = LoadIssuesFromServer(issueFilter);

                    // Collect RoleIssues from CustomField of Issue as comma separated values.
                    var roleIssues = string.Empty;
                    // The built string starts with a comma, giving a leading empty item that
                    // GetIssueNumbersFromList skips. Example: values "12, 15" and "15,20" give
                    // ",12, 15,15,20", parsed to 12, 15, 15, 20.
                    foreach (var issueDto in issueDtos)
                    {
                        var customField = issueDto.CustomFields["RoleIssues"];
                        if (customField != null)
                        {
                            roleIssues += "," + customField.FormattedData;
                        }
                    }

                    // Find all issue ids.
                    var issueIdStrings = GetIssueNumbersFromList(roleIssues);
                    var issueIds = new List<int>();
                    // Removes duplicates while keeping first-seen order, so the example above
                    // yields 12, 15, 20 and each issue is loaded once.
                    foreach (var issueId in issueIdStrings)
                    {
                        if (!issueIds.Contains(issueId))
                        {
                            issueIds.Add(issueId);
                        }
                    }

                    // Convert to Issue.
                    var issues = GetIssues(issueIds);
                    // The final order is by title, not by id or source order.
                    return issues.OrderBy(issue => issue.Title).ToList();
                }

                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Raw item fetch with no conversion and no OnIssueLoaded event.
        /// </summary>
        public Countersoft.Gemini.Commons.Dto.IssueDto LoadIssue(int issueId)
        {
            return ServiceManager.Item.Get(issueId);
        }

        /// <summary>
        /// Translates this program's IssueFilter into the API filter: scalar fields are copied as
        /// they are, then reporter ids and custom field property/value pairs are appended to the
        /// new filter's collections. CreateIssueFilterFromWorkspace performs the reverse mapping.
        /// </summary>
        private List<Countersoft.Gemini.Commons.Dto.IssueDto> LoadIssuesFromServer(IssueFilter issueFilter)
        {
            var filter = new Countersoft.Gemini.Commons.Entity.IssuesFilter
            {
                Projects = issueFilter.Project,
                Types = issueFilter.Types,
                Statuses = issueFilter.Statuses,
                Versions = issueFilter.Versions,
                Components = issueFilter.Components,
                IncludeClosed = issueFilter.IncludeClosed,
                SortField = issueFilter.SortField,
                SortOrder = issueFilter.SortOrder,
                Resources = issueFilter.Resources,
                ReportedByUserId = issueFilter.ReportedByUserId
            };

            foreach (var reporter in issueFilter.ReportedBy)
            {
                filter.ReportedBy.Add(reporter);
            }

            foreach (var customFieldFilter in issueFilter.CustomFieldFilters)
            {
                filter.CustomFieldsAcrossTemplates.Add(new Countersoft.Gemini.Commons.Entity.Pair<string, string>(customFieldFilter.Property, customFieldFilter.Value));
            }

            return ServiceManager.Item.GetFilteredItems(filter);
        }

        /// <summary>
        /// Reads the saved workspace by number and runs its stored filter on the server; no
        /// IssueFilter fields apply here.
        /// </summary>
        public List<Issue> GetIssuesFromWorkspace(int workspaceNumber)
        {
            var workspace = ServiceManager.NavigationCard.Get(workspaceNumber);
            var issueDtos = ServiceManager.Item.GetFilteredItems(workspace.Filter);
            return ConvertToGeminiIssues(issueDtos);
        }

        private List<Issue> ConvertToGeminiIssues(List<Countersoft.Gemini.Commons.Dto.IssueDto> issueDtos)
        {
            // Uses the one-argument overload, so OnIssueLoaded fires for every issue.
            return issueDtos.Select(ConvertToGeminiIssue).ToList();
        }

        private Issue ConvertToGeminiIssue(Countersoft.Gemini.Commons.Dto.IssueDto issueDto)
        {
            return ConvertToGeminiIssue(issueDto, true);
        }

        /// <summary>
        /// Copies the DTO fields into an Issue, reducing item links in the description to bare ids
        /// and building IssueUrl from this instance's address; id 42 gives the address followed by
        /// /workspace/0/item/42. Chapter comes from the first custom field of that name, or is
        /// empty.
        /// </summary>
        private Issue ConvertToGeminiIssue(Countersoft.Gemini.Commons.Dto.IssueDto issueDto, bool invokeOnIssueLoaded)
        {
            var issue = new Issue
            {
                Id = issueDto.Id,
                ProjectName = issueDto.ProjectName,
                ProjectCode = issueDto.ProjectCode,
                Title = issueDto.Title,
                Description = ReduceIssueLink(issueDto.Description),
                Type = issueDto.Type,
                ResourceNames = issueDto.ResourceNames,
                Status = issueDto.Status,
                Priority = issueDto.Priority,
                AffectedVersion = issueDto.AffectedVersionNumbers,
                TargetVersion = issueDto.FixedInVersion,
                Chapter = GetCustomField(issueDto, "Chapter"),
                IssueUrl = _geminiAddress + "/workspace/0/item/" + issueDto.Id,
                Components = issueDto.ComponentNames,
                Created = issueDto.Created,
                Creator = issueDto.Creator,
                Reporter = issueDto.Reporter,
                Revised = issueDto.Revised,
                ClosedDate = issueDto.ClosedDate
            };

            foreach (var customFieldDataDto in issueDto.CustomFields)
            {
                // Custom fields sharing a name with a property of Issue, or with its no-space
                // variants, are skipped so they are not listed twice.
                switch (customFieldDataDto.Name)
                {
                    case "IssueUrl":
                    case "Id":
                    case "Title":
                    case "Description":
                    case "Type":
                    case "TypeWithoutSpace":
                    case "Status":
                    case "StatusWithoutSpace":
                    case "Priority":
                    case "PriorityWithoutSpace":
                    case "Components":
                    case "Chapter":
                    case "TargetVersion":
                        continue;
                }

                // The name check keeps only the first custom field of a given name; later ones
                // with the same name are dropped.
                if (!issue.CustomFields.Contains(customFieldDataDto.Name))
                {
                    issue.CustomFields.Add(new IssueCustomField(customFieldDataDto.Name, ReduceIssueLink(customFieldDataDto.FormattedData)));
                }
            }

            if (invokeOnIssueLoaded)
            {
                OnIssueLoaded?.Invoke(issue);
            }

            return issue;
        }

        private static string ReduceIssueLink(string value)
        {
            // Only absolute-path item links are matched; ids are limited to 1 to 10 digits.
            // An empty or missing value is returned unchanged, as in PopulateIssueLink.
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            // Example: <a href="/workspace/7/item/42"> becomes <a href="42">; the rest of the
            // anchor and any text outside such links is left as is. PopulateIssueLink later turns
            // the bare id into a usable target.
            return Regex.Replace(value, "<a href=\"\\/workspace\\/[0-9]{1,10}\\/item\\/[0-9]{1,10}\">", ReduceIssueLinkFromMatchEvaluator);
        }

        private static string ReduceIssueLinkFromMatchEvaluator(Match match)
        {
            // Erste Zeile: <a href="/workspace/0/item/3559">
            // Zweite Zeile: <a href="3559">
            var items = match.Value.Split(new char[] { '/' });
            // The segment after the final slash is the id followed by the closing quote and
            // bracket, e.g. 42">, which the next line strips; Convert.ToInt32 then drops leading
            // zeros, so 0042 becomes 42.
            var itemId = items[items.Length - 1];
            itemId = itemId.Replace("\">", string.Empty);
            return string.Format("<a href=\"{0}\">", Convert.ToInt32(itemId));
        }

        /// <summary>
        /// Must run after all lists are converted: first gathers the distinct ids across every
        /// list, then rewrites links in descriptions and custom field values, so a link to an issue
        /// in any of the lists points inside the report. An issue object seen twice is processed
        /// twice, which changes nothing the second time because rewritten links no longer match the
        /// bare-id pattern.
        /// </summary>
        public void UpdateIssueLinks(List<List<Issue>> issueLists)
        {
            // Collect all available Issue Ids.
            _availableIssues = new List<int>();
            foreach (var issues in issueLists)
            {
                foreach (var issue in issues)
                {
                    if (!_availableIssues.Contains(issue.Id))
                    {
                        _availableIssues.Add(issue.Id);
                    }
                }
            }

            // And update the hyperlinks in descriptions and customfields.
            foreach (var issues in issueLists)
            {
                foreach (var issue in issues)
                {
                    issue.Description = PopulateIssueLink(issue.Description);
                    foreach (var customField in issue.CustomFields)
                    {
                        customField.Value = PopulateIssueLink(customField.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Matches only bare numeric hrefs such as those produced by ReduceIssueLink, and needs
        /// _availableIssues set by UpdateIssueLinks.
        /// </summary>
        private string PopulateIssueLink(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            return Regex.Replace(value, "<a href=\"[0-9]{1,10}\">", PopulateIssueLinkFromMatchEvaluator);
        }

        private string PopulateIssueLinkFromMatchEvaluator(Match match)
        {
            // Erste Zeile: <a href="3559">
            // Zweite Zeile: <a href="#3559">
            var items = match.Value.Split(new char[] { '\"' });
            // Splitting <a href="42"> on the double quote gives <a href=, 42 and >, so the
            // second-to-last part is the id.
            var itemId = Convert.ToInt32(items[items.Length - 2]);

            // Optimization.
            // Check if item is available in current report.
            // If it is not available it can only be a subtask, so we redirect to Gemini.
            if (!_availableIssues.Contains(itemId))
            {
                // Example: id 42 not in the report becomes an anchor to this instance's address
                // followed by /workspace/0/item/42.
                return "<a href=\"" + _geminiAddress + "/workspace/0/item/" + itemId + "\">";
            }

            // Otherwise we redirect in the same report.
            return string.Format("<a href=\"#{0}\">", itemId);
        }

        /// <summary>
        /// Compares names with case-sensitive Equals and returns the first match's formatted data,
        /// or an empty string when none matches.
        /// </summary>
        private static string GetCustomField(Countersoft.Gemini.Commons.Dto.IssueDto issue, string name)
        {
            foreach (var customField in issue.CustomFields)
            {
                if (customField.Name.Equals(name))
                {
                    // Return first value.
                    return customField.FormattedData;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Sends the entity to the server and returns the DTO the server hands back.
        /// </summary>
        public Countersoft.Gemini.Commons.Dto.IssueDto CreateIssue(Countersoft.Gemini.Commons.Entity.Issue issue)
        {
            return ServiceManager.Item.Create(issue);
        }

        public Countersoft.Gemini.Commons.Dto.IssueDto UpdateIssue(Countersoft.Gemini.Commons.Entity.Issue issue)
        {
            return ServiceManager.Item.Update(issue);
        }

        public Countersoft.Gemini.Commons.Dto.IssueDto UpdateIssue(Countersoft.Gemini.Commons.Dto.IssueDto issue)
        {
            // Unwraps the DTO's entity and updates through the entity overload.
            return UpdateIssue(issue.Entity);
        }

        public Countersoft.Gemini.Commons.Entity.CustomFieldData UpdateCustomField(Countersoft.Gemini.Commons.Entity.CustomFieldData customFieldData)
        {
            return ServiceManager.Item.CustomFieldDataUpdate(customFieldData);
        }

        public void UpdateCustomField(Countersoft.Gemini.Commons.Dto.CustomFieldDataDto customFieldDataDto)
        {
            UpdateCustomFields(new List<Countersoft.Gemini.Commons.Dto.CustomFieldDataDto> { customFieldDataDto });
        }

        /// <summary>
        /// One server call per field, in list order, with no batching; if a call throws, the fields
        /// before it have already been updated.
        /// </summary>
        public void UpdateCustomFields(List<Countersoft.Gemini.Commons.Dto.CustomFieldDataDto> customFieldDataDtos)
        {
            foreach (var customFieldDataDto in customFieldDataDtos)
            {
                ServiceManager.Item.CustomFieldDataUpdate(customFieldDataDto.Entity);
            }
        }

        public void CommentIssue(int issueId, int userId, string comment)
        {
            var issueComment = new Countersoft.Gemini.Commons.Entity.IssueComment
            { IssueId = issueId, Comment = comment, UserId = userId };
            ServiceManager.Item.IssueCommentCreate(issueComment);
        }

        /// <summary>
        /// Resolves the name through GetUserId; an unresolved name yields -1, which is passed on as
        /// the user id.
        /// </summary>
        public void CommentIssue(int issueId, string username, string comment)
        {
            CommentIssue(issueId, GetUserId(username), comment);
        }

        /// <summary>
        /// Splits on commas, trims each item and keeps only items made entirely of digits 0 to 9;
        /// others are ignored and duplicates are kept. Example: " 12, abc,,7 " gives 12 and 7.
        /// </summary>
        public static List<int> GetIssueNumbersFromList(string commaSeparatedList)
        {
            var issueIds = new List<int>();

            // Split string by comma.
            var items = commaSeparatedList.Split(new char[] { ',' });
            if (items.Length == 0)
            {
                return issueIds;
            }

            foreach (var itemValue in items)
            {
                var itemIdString = itemValue.Trim();
                if (!string.IsNullOrWhiteSpace(itemIdString))
                {
                    if (Regex.IsMatch(itemIdString, "^[0-9]+$"))
                    {
                        issueIds.Add(Convert.ToInt32(itemIdString));
                    }
                }
            }

            return issueIds;
        }

        /// <summary>
        /// Reads one id per line from the first comma-separated column: quotes are removed and only
        /// the text after the last hyphen is used. Example: a line starting with "PRJ-123", quoted
        /// or not, gives 123, while a header such as Key,Title is skipped because Key is not
        /// numeric. Duplicates are kept.
        /// </summary>
        public static List<int> GetIssueNumbersFromFile(string[] csvContent)
        {
            var issueIds = new List<int>();

            foreach (var csvContentLine in csvContent)
            {
                // Split line by comma.
                var parts = csvContentLine.Split(new char[] { ',' });
                if (parts.Length == 0)
                {
                    continue;
                }

                var item = parts[0];
                if (string.IsNullOrWhiteSpace(item))
                {
                    continue;
                }

                var itemParts = item.Trim().Replace("\"", "").Split(new char[] { '-' });
                // A value with no hyphen splits into itself, so a plain 123 also works.
                var itemIdString = itemParts[itemParts.Length - 1];

                // Check if the id is not empty and only contains numbers.
                if (!string.IsNullOrWhiteSpace(itemIdString))
                {
                    if (Regex.IsMatch(itemIdString, "^[0-9]+$"))
                    {
                        issueIds.Add(Convert.ToInt32(itemIdString));
                    }
                }
            }

            return issueIds;
        }

        /// <summary>
        /// Builds a name-to-id map in which each user's email, username and full name are all keys;
        /// if two users share a key, the later user in the list wins. The task is created but not
        /// started, so the caller must call Start or RunSynchronously before awaiting it.
        /// </summary>
        public Task<IDictionary<string, int>> LoadUserIdsByNameAsync()
        {
            return new Task<IDictionary<string, int>>(() =>
            {
                var usersDictionary = new Dictionary<string, int>();
                var users = ServiceManager.User.GetUsers().Select(u => u.Entity).ToList();
                foreach (var user in users)
                {
                    // Add email.
                    if (!string.IsNullOrEmpty(user.Email))
                    {
                        usersDictionary[user.Email] = user.Id;
                    }

                    // Add username.
                    if (!string.IsNullOrEmpty(user.Username))
                    {
                        usersDictionary[user.Username] = user.Id;
                    }

                    // Add fullname.
                    if (!string.IsNullOrEmpty(user.Fullname))
                    {
                        usersDictionary[user.Fullname] = user.Id;
                    }
                }

                return usersDictionary;
            });
        }

        public Task<IDictionary<int, string>> LoadEmailsByUserIdAsync()
        {
            // Also returned unstarted; users without an email are left out of the map.
            return new Task<IDictionary<int, string>>(() =>
            {
                return ServiceManager.User.GetUsers().Where(u => !string.IsNullOrEmpty(u.Entity.Email)).ToDictionary(u => u.Entity.Id, u => u.Entity.Email);
            });
        }

        public Task<IDictionary<int, string>> LoadFirstnamesByUserIdAsync()
        {
            // Unstarted like the others; only users with a non-empty first name appear.
            return new Task<IDictionary<int, string>>(() =>
            {
                return ServiceManager.User.GetUsers().Where(u => !string.IsNullOrEmpty(u.Entity.Firstname)).ToDictionary(u => u.Entity.Id, u => u.Entity.Firstname);
            });
        }

        public Task<IDictionary<int, string>> LoadLastnamesByUserIdAsync()
        {
            // Unstarted; maps ids to the Surname field, skipping users without one.
            return new Task<IDictionary<int, string>>(() =>
            {
                return ServiceManager.User.GetUsers().Where(u => !string.IsNullOrEmpty(u.Entity.Surname)).ToDictionary(u => u.Entity.Id, u => u.Entity.Surname);
            });
        }

        /// <summary>
        /// Returns -1 for null, empty or unresolved names. Lookup order: the static cache, then
        /// GeminiCache, then the full user list from the server. Only ids found on the server are
        /// stored in the static cache; a GeminiCache hit is returned without being cached in
        /// memory.
        /// </summary>
        public int GetUserId(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return -1;
            }

            // At first look in the cache.
            if (CachedUsersByName.ContainsKey(username))
            {
                return CachedUsersByName[username];
            }

            // Second look in cache file.
            var userId = GeminiCache.GetUserIdByName(username);
            if (userId == -1)
            {
                // Third load all users.
                var users = ServiceManager.User.GetUsers().Select(u => u.Entity).ToList();

                // Try to look for exact match.
                var user = users.FirstOrDefault(u => u.Email == username || u.Username == username || u.Fullname == username);

                // Administration name is often "adm-xyz".
                // So try check users which have the same ending.
                if (user == null)
                {
                    // Case-insensitive suffix match on usernames, e.g. smith matches adm-smith;
                    // the first such user in list order wins.
                    user = users.Where(u => !string.IsNullOrWhiteSpace(u.Username))
                        .FirstOrDefault(u => u.Username.ToLower().EndsWith(username.ToLower()));
                }

                // Fourth look by using the Gemini API which may have other searching parameters for users (but seems not to work like expected).
                if (user == null)
                {
                    // The null-conditional access turns a null API result into a null user instead
                    // of an exception.
                    user = ServiceManager.User.GetUsername(username)?.Entity;
                }

                // When nothing is found, userId stays -1 and nothing is cached, so the next call
                // repeats the whole search.
                if (user != null)
                {
                    userId = user.Id;

                    // Save user id to cache.
                    CachedUsersByName.Add(username, userId);
                }
            }

            return userId;
        }

        /// <summary>
        /// Returns null when the name cannot be resolved; otherwise delegates to the id overload.
        /// </summary>
        public string GetUserEmail(string username)
        {
            var userId = GetUserId(username);
            if (userId < 0)
            {
                return null;
            }

            return GetUserEmail(userId);
        }

        /// <summary>
        /// Rejects ids of zero or below. Lookup order matches GetUserId: static cache, GeminiCache,
        /// then the server. The server result is cached even when null, so a user without an email
        /// is not fetched again; a GeminiCache hit is not copied into the static cache.
        /// </summary>
        public string GetUserEmail(int userId)
        {
            if (userId <= 0)
            {
                return null;
            }

            // At first look in the cache.
            if (CachedEmailsByUserId.ContainsKey(userId))
            {
                return CachedEmailsByUserId[userId];
            }

            // Second look in cache file.
            var email = GeminiCache.GetEmailByUserId(userId);
            if (email == null)
            {
                // Third load the user.
                email = ServiceManager.User.GetUser(userId)?.Entity?.Email;

                // Save user email to cache.
                CachedEmailsByUserId.Add(userId, email);
            }

            return email;
        }

        /// <summary>
        /// Returns null for unresolved names, like GetUserEmail(string).
        /// </summary>
        public string GetUserFirstName(string username)
        {
            var userId = GetUserId(username);
            if (userId < 0)
            {
                return null;
            }

            return GetUserFirstName(userId);
        }

        /// <summary>
        /// Same cache order and null caching as GetUserEmail(int), reading the Firstname field.
        /// </summary>
        public string GetUserFirstName(int userId)
        {
            if (userId <= 0)
            {
                return null;
            }

            // At first look in the cache.
            if (CachedFirstnamesByUserId.ContainsKey(userId))
            {
                return CachedFirstnamesByUserId[userId];
            }

            // Second look in cache file.
            var username = GeminiCache.GetFirstnameByUserId(userId);
            if (username == null)
            {
                // Third load the user.
                username = ServiceManager.User.GetUser(userId)?.Entity?.Firstname;

                // Save user first name to cache.
                CachedFirstnamesByUserId.Add(userId, username);
            }

            return username;
        }

        public string GetUserLastName(string username)
        {
            var userId = GetUserId(username);
            if (userId < 0)
            {
                return null;
            }

            return GetUserLastName(userId);
        }

        /// <summary>
        /// Same pattern again, reading the Surname field.
        /// </summary>
        public string GetUserLastName(int userId)
        {
            if (userId <= 0)
            {
                return null;
            }

            // At first look in the cache.
            if (CachedLastnamesByUserId.ContainsKey(userId))
            {
                return CachedLastnamesByUserId[userId];
            }

            // Second look in cache file.
            var username = GeminiCache.GetLastnameByUserId(userId);
            if (username == null)
            {
                // Third load the user.
                username = ServiceManager.User.GetUser(userId)?.Entity?.Surname;

                // Save user last name to cache.
                CachedLastnamesByUserId.Add(userId, username);
            }

            return username;
        }

        /// <summary>
        /// Reverse of LoadIssuesFromServer: copies a saved workspace filter into an IssueFilter in
        /// Project mode, so passing the result to GetIssues runs it as a server filter. HtmlTarget
        /// is set to Issues and Workspace keeps its empty default.
        /// </summary>
        public IssueFilter CreateIssueFilterFromWorkspace(int workspaceNumber)
        {
            var workspace = ServiceManager.NavigationCard.Get(workspaceNumber);
            var geminiFilter = workspace.Filter;
            var issueFilter = new IssueFilter
            {
                Mode = FilterMode.Project,
                HtmlTarget = "Issues",
                Project = geminiFilter.Projects,
                Types = geminiFilter.Types,
                Statuses = geminiFilter.Statuses,
                Versions = geminiFilter.Versions,
                Components = geminiFilter.Components,
                IncludeClosed = geminiFilter.IncludeClosed,
                SortField = geminiFilter.SortField,
                SortOrder = geminiFilter.SortOrder,
                Resources = geminiFilter.Resources,
                ReportedByUserId = geminiFilter.ReportedByUserId
            };

            foreach (var reporter in geminiFilter.ReportedBy)
            {
                issueFilter.ReportedBy.Add(reporter);
            }

            foreach (var customFieldAcrossTemplateFilter in geminiFilter.CustomFieldsAcrossTemplates)
            {
                issueFilter.CustomFieldFilters.Add(new IssueCustomFieldFilter(customFieldAcrossTemplateFilter.Key, customFieldAcrossTemplateFilter.Value));
            }

            return issueFilter;
        }

        /// <summary>
        /// Matches the component name exactly and case-sensitively; returns 0, the int default,
        /// when no component matches.
        /// </summary>
        public int GetComponentId(int projectId, string component)
        {
            // Find pos by LINQ.
            return ServiceManager.Projects.GetComponents(projectId).Where(componentDto => componentDto.Entity.Name.Equals(component)).Select(componentDto => componentDto.Entity.Id).FirstOrDefault();
        }

        /// <summary>
        /// Uses the fixed default base, not the address this instance was built with, which is why
        /// it can be static.
        /// </summary>
        public static string GetIssueUrl(uint issueId)
        {
            return DefaultGeminiIssueUrl + issueId;
        }

        /// <summary>
        /// Same as GetIssueUrl but with the alternate default base.
        /// </summary>
        public static string GetIssueSimpleUrl(uint issueId)
        {
            return DefaultGeminiSimpleIssueUrl + issueId;
        }
    }
}
