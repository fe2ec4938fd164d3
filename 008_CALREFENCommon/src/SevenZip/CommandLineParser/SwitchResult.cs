/*
 * Records the outcome of matching one switch; ThereIs starts false and PostStrings starts empty.
 */
using System.Collections;

namespace SevenZip.CommandLineParser
{
    public class SwitchResult
    {
        public bool ThereIs;
        public bool WithMinus;
        public int PostCharIndex;
        public ArrayList PostStrings = new ArrayList();
        public SwitchResult()
        {
            ThereIs = false;
        }
    }
}
