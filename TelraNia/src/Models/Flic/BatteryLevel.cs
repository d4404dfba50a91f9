/*
 * Battery reading with an estimated percentage, a voltage and a long UTC timestamp.
 */
namespace TelraNia.Models.Flic
{
public class BatteryLevel
{
  public int EstimatedPercentage { get; set; }
  public double Voltage { get; set; }
  public long TimestampUtc { get; set; }
}
}
