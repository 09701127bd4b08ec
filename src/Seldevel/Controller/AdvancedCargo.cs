namespace Seldevel.Controller
{
    public enum AdvancedCargo
    {
        Default,
        String,
        File,
    }
}
