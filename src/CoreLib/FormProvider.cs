using System.Threading.Tasks;

namespace CoreLib
{
    public interface FormProvider<captionInstance> : ToolboxToken where captionInstance : ToolbarService
    {

        /// <summary>
        /// The result type is limited to ToolbarService or a type derived from it.
        /// </summary>
        Task<captionInstance> UpdateOutline(DiskEventArgs p0);

    }
}
