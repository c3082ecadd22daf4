/*
 * The water quality states, kept on water storage as WaterQuality.
 */
namespace RenlaLix
{
    public enum ContaminationLevel
    {
        Untreated,
        Contaminated
    }
}
