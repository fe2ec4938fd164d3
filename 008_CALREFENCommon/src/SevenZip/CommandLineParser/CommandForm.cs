/*
 * Holds plain data records for command-line parsing: a command form's identifier string and mode
 * flag, and a character set that may allow emptiness.
 */
namespace SevenZip.CommandLineParser
{
    public class CommandForm
    {
        public bool PostStringMode;
        public string IDString = "";

        public CommandForm(string idString, bool postStringMode)
        {
            IDString = idString;
            PostStringMode = postStringMode;
        }
    }

    internal class CommandSubCharsSet
    {
        public bool EmptyAllowed;
        public string Chars = "";
    }


}
