// Stand-in for the Countersoft Gemini API client's ServiceManager (the real package is not served).
// There is no Gemini server here: the stand-in keeps what is created through it in memory and starts
// empty, so the calling code runs; it never reaches a network.
using System.Collections.Generic;
using System.Linq;
using Countersoft.Gemini.Commons.Dto;
using Countersoft.Gemini.Commons.Entity;

namespace Countersoft.Gemini.Api
{
    public class ServiceManager
    {
        public ServiceManager(string address)
            : this(address, string.Empty, string.Empty, string.Empty, false)
        {
        }

        /// <summary>
        /// The user, password, API key and domain flag are ignored in this stub and nothing signs
        /// in, unlike the Gemini client, which authenticates to its server with them.
        /// </summary>
        public ServiceManager(string address, string user, string password, string apiKey, bool isDomainUser)
        {
            Address = address;
        }

        public string Address { get; }

        public ItemService Item { get; } = new ItemService();

        public NavigationCardService NavigationCard { get; } = new NavigationCardService();

        public UserService User { get; } = new UserService();

        public ProjectService Projects { get; } = new ProjectService();
    }

    public class ItemService
    {
        private readonly Dictionary<int, IssueDto> _issues = new Dictionary<int, IssueDto>();

        private readonly List<IssueComment> _comments = new List<IssueComment>();

        public IssueDto Get(int issueId) => _issues.TryGetValue(issueId, out var issue) ? issue : null;

        /// <summary>
        /// The filter is ignored in this stub, so every stored issue comes back, unlike a Gemini
        /// server, which returns only the matching items.
        /// </summary>
        public List<IssueDto> GetFilteredItems(IssuesFilter filter) => _issues.Values.ToList();

        public IssueDto Create(Issue issue)
        {
            if (issue.Id <= 0)
            {
                issue.Id = _issues.Count == 0 ? 1 : _issues.Keys.Max() + 1;
            }

            _issues[issue.Id] = new IssueDto(issue);
            return _issues[issue.Id];
        }

        public IssueDto Update(Issue issue)
        {
            IssueDto issueDto = Get(issue.Id);
            if (issueDto == null)
            {
                return null;
            }

            issueDto.Entity = issue;
            return issueDto;
        }

        public CustomFieldData CustomFieldDataUpdate(CustomFieldData customFieldData)
        {
            CustomFieldDataDto field = Get(customFieldData.IssueId)?.CustomFields.FirstOrDefault(c => c.Entity.Id == customFieldData.Id);
            if (field != null)
            {
                field.Entity = customFieldData;
                field.FormattedData = customFieldData.Data;
            }

            return customFieldData;
        }

        public IssueComment IssueCommentCreate(IssueComment comment)
        {
            _comments.Add(comment);
            return comment;
        }
    }

    public class NavigationCardService
    {
        public NavigationCardDto Get(int cardId) => new NavigationCardDto();
    }

    public class UserService
    {
        private readonly List<UserDto> _users = new List<UserDto>();

        public List<UserDto> GetUsers() => _users.ToList();

        public UserDto GetUser(int userId) => _users.FirstOrDefault(u => u.Entity.Id == userId);

        public UserDto GetUsername(string username) => _users.FirstOrDefault(u => u.Entity.Username == username);
    }

    public class ProjectService
    {
        /// <summary>
        /// This stub always gives an empty list, whatever the project.
        /// </summary>
        public List<ProjectComponentDto> GetComponents(int projectId) => new List<ProjectComponentDto>();
    }
}
