/*
 * A label and value pair; plain data with no behaviour.
 */
namespace RenlaLix
{
    public class GarrerenModOption
    {
        public string label;
        public float value;
    }
}
