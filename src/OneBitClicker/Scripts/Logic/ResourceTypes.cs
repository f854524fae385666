/*
 * Names the five resource kinds with fixed numeric values.
 */
namespace OneBitClicker.Scripts.Logic {
    public enum ResourceTypes {
        Coin = 0,
        Food = 1,
        Population = 2,
        Stone = 3,
        Wood = 4
    }
}
