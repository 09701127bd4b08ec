using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public delegate void ExceptionBundleHandler(ExceptionBundle exBundle);
}
