/// <summary>
/// Holds one frequency value and its RF level, both as decimals.
/// </summary>
public struct DataRow
{
    public decimal Freq;
    public decimal RfLevel;
}
