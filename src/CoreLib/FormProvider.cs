using System.Threading.Tasks;

namespace CoreLib
{
    public interface FormProvider<captionInstance> : IImageRenderer where captionInstance : ISaveableImage
    {

        /// <summary>
        /// The result type is limited to ISaveableImage or a type derived from it.
        /// </summary>
        Task<captionInstance> UpdateOutline(DiskEventArgs p0);

    }
}
