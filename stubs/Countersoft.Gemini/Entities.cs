// Stand-in for the Countersoft Gemini client's entity and DTO types (the real package is not served).
// Only the members that EvraFen calls; plain data holders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Countersoft.Foundation.Commons.Entity
{
    /// <summary>Base of the stand-in's entities.</summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }
}

namespace Countersoft.Foundation.Commons.Extensions
{
    /// <summary>EvraFen names this namespace in a using only; nothing in it is called.</summary>
    public static class StringExtensions
    {
    }
}

namespace Countersoft.Gemini.Commons.Entity
{
    using Countersoft.Foundation.Commons.Entity;

    public class Pair<TKey, TValue>
    {
        public Pair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }

    public class IssuesFilter
    {
        public string Projects { get; set; } = string.Empty;
        public string Types { get; set; } = string.Empty;
        public string Statuses { get; set; } = string.Empty;
        public string Versions { get; set; } = string.Empty;
        public string Components { get; set; } = string.Empty;
        public bool IncludeClosed { get; set; }
        public string SortField { get; set; } = string.Empty;
        public string SortOrder { get; set; } = string.Empty;
        public string Resources { get; set; } = string.Empty;
        public int ReportedByUserId { get; set; }
        public List<int> ReportedBy { get; set; } = new List<int>();
        public List<Pair<string, string>> CustomFieldsAcrossTemplates { get; set; } = new List<Pair<string, string>>();
    }

    public class Issue : BaseEntity
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class CustomFieldData : BaseEntity
    {
        public int IssueId { get; set; }
        public string Data { get; set; }
    }

    public class IssueComment : BaseEntity
    {
        public int IssueId { get; set; }
        public int UserId { get; set; }
        public string Comment { get; set; }
    }

    public class User : BaseEntity
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
        public string Fullname { get; set; }
    }

    public class Component : BaseEntity
    {
        public string Name { get; set; }
    }

    public class NavigationCard : BaseEntity
    {
        public IssuesFilter Filter { get; set; } = new IssuesFilter();
    }
}

namespace Countersoft.Gemini.Commons.Dto
{
    using Countersoft.Gemini.Commons.Entity;

    public class CustomFieldDataDto
    {
        public string Name { get; set; }
        public string FormattedData { get; set; }
        public CustomFieldData Entity { get; set; } = new CustomFieldData();
    }

    /// <summary>The custom fields of an issue; the name indexer gives null for a missing field.</summary>
    public class CustomFieldDataDtoList : List<CustomFieldDataDto>
    {
        public CustomFieldDataDto this[string name] => this.FirstOrDefault(c => c.Name == name);
    }

    public class IssueDto
    {
        public IssueDto() : this(new Issue()) { }

        public IssueDto(Issue entity)
        {
            Entity = entity;
        }

        public Issue Entity { get; set; }
        public int Id { get => Entity.Id; set => Entity.Id = value; }
        public string Title { get => Entity.Title; set => Entity.Title = value; }
        public string Description { get => Entity.Description; set => Entity.Description = value; }
        public string ProjectName { get; set; }
        public string ProjectCode { get; set; }
        public string Type { get; set; }
        public string ResourceNames { get; set; }
        public string Status { get; set; }
        public string Priority { get; set; }
        public string AffectedVersionNumbers { get; set; }
        public string FixedInVersion { get; set; }
        public string ComponentNames { get; set; }
        public DateTime Created { get; set; }
        public string Creator { get; set; }
        public string Reporter { get; set; }
        public DateTime Revised { get; set; }
        public DateTime? ClosedDate { get; set; }
        public CustomFieldDataDtoList CustomFields { get; set; } = new CustomFieldDataDtoList();
    }

    public class UserDto
    {
        public User Entity { get; set; } = new User();
    }

    public class ProjectComponentDto
    {
        public Component Entity { get; set; } = new Component();
    }

    public class NavigationCardDto
    {
        public IssuesFilter Filter { get; set; } = new IssuesFilter();
    }
}
