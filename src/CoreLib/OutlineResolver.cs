/*
 * Plain mutable holder for a file name and a file path, set through the constructor and changeable
 * afterwards.
 */
namespace CoreLib
{
    public class OutlineResolver
    {
        private string fileName;
        private string filePath;

        public OutlineResolver(string fileName, string filePath)
        {
            FileName = fileName;
            FilePath = filePath;
        }

        public string FileName
        {
            get => fileName;
            set => fileName = value;
        }

        public string FilePath
        {
            get => filePath;
            set => filePath = value;
        }
    }
}
