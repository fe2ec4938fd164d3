/*
 * Holds one issue record with its project, classification, version, people and date fields, plus
 * two key/value collections for custom and additional properties. Derived properties give
 * space-free forms of type, status and priority. ChapterIdentifier and ChapterTitle split the
 * chapter text at its first space.
 */
using System;

namespace EvraFen.Data
{
    public class Issue
    {
        public string IssueUrl { get; set; }

        public string Template { get; set; }

        public string Chapter { get; set; }

        public int Id { get; set; }

        public string ProjectName { get; set; }

        public string ProjectCode { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ResourceNames { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Trims and removes every space, so "In Progress" becomes "InProgress"; null stays null.
        /// </summary>
        public string TypeWithoutSpace
        {
            get { return Type == null ? null : Type.Trim().Replace(" ", ""); }
        }

        public string Status { get; set; }

        public string StatusWithoutSpace
        {
            get { return Status == null ? null : Status.Trim().Replace(" ", ""); }
        }

        public string Priority { get; set; }

        public string PriorityWithoutSpace
        {
            get { return Priority == null ? null : Priority.Trim().Replace(" ", ""); }
        }

        public string AffectedVersion { get; set; }

        public string TargetVersion { get; set; }

        public string Components { get; set; }

        public DateTime Created { get; set; }

        public string Creator { get; set; }

        public string Reporter { get; set; }

        public DateTime Revised { get; set; }

        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// Returns the text before the first space, so "3.2 Setup" gives "3.2"; a chapter without
        /// spaces is returned whole.
        /// </summary>
        public string ChapterIdentifier
        {
            get { return Chapter == null ? null : Chapter.Split(new char[] { ' ' })[0]; }
        }
        /// <summary>
        /// Returns the trimmed text after the first space, or null when the chapter is blank or has
        /// no space.
        /// </summary>
        public string ChapterTitle
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Chapter))
                    return null;
                var index = Chapter.IndexOf(" ");
                if (index >= 0)
                    return Chapter.Substring(index).Trim();
                else
                    return null;
            }
        }
        /// <summary>
        /// Both collections start empty rather than null.
        /// </summary>
        public IssueCustomFieldCollection  CustomFields { get; set; } = new IssueCustomFieldCollection();

        public IssueCustomFieldCollection AdditionalProperties { get; set; } = new IssueCustomFieldCollection();

        /// <summary>
        /// Prefixes the chapter only when it is non-blank, as in "3.2 Setup [17] Title" versus
        /// "[17] Title".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Chapter))
                return string.Format("{0} [{1}] {2}", Chapter, Id, Title);
            else
                return string.Format("[{0}] {1}", Id, Title);
        }
    }
}
