/*
 * Declares a delegate for handlers that receive a single file path string.
 */
namespace CoreLib
{
    public delegate void ImageType(string filePath);
}
