/*
 * Holds one free-text comment; ToString shows up to 40 characters, else the first 39 plus "...".
 */
namespace EvraFen.QualityData.Data 
{
    public class TestComment : ITestComment
    {
        public string Comment { get; set; }

        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Comment) || Comment.Length <= 40)
            {
                return Comment;
            }

            return Comment.Substring(0, 39) + "...";
        }
    }
}
