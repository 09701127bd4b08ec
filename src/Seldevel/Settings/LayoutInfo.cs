/*
 * Holds a layout's traits and template as two plain public string fields.
 */
namespace Seldevel.Settings
{
    public class LayoutInfo
    {
        public string Traits;
        public string Template;
    }
}
