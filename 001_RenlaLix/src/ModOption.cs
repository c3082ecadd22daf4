using RimWorld;

namespace RenlaLix
{
    /// <summary>
    /// Two GarrerenModOptions defs, bound at load by field name.
    /// </summary>
    [DefOf]
    public static class ModOption
    {
        public static GarrerenModOptions SewageProcRate;
        public static GarrerenModOptions SewageGridCapacity;
    }
}
