/*
 * Reads and writes a single SystemEvent as DataContract XML through one shared static serializer.
 */
namespace CALREFEN.Toolkit
{
    public static class SystemEventPersistor
    {
        static readonly System.Runtime.Serialization.DataContractSerializer Serializer = new System.Runtime.Serialization.DataContractSerializer(typeof (SystemEvent));

        public static SystemEvent Load(string filename)
        {
            // Opens the file read-only. FileMode.Open throws when the file does not exist.
            using (var stream = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                return (SystemEvent)Serializer.ReadObject(stream);
            }
        }

        public static void Save(SystemEvent systemEvent, string filename)
        {
            string directory = System.IO.Path.GetDirectoryName(filename);
            // A bare file name has no directory part, so nothing is created. Otherwise, missing
            // parent folders are created before writing.
            if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            // File.Create truncates and overwrites an existing file.
            using (var stream = System.IO.File.Create(filename))
            {
                Serializer.WriteObject(stream, systemEvent);
                stream.Flush();
            }
        }
    }
}
