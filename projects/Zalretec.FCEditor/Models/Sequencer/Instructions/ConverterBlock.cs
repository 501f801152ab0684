/*
 * Holds a linear mapping from an input range to an output range. Mapping inputs 0..1000 to outputs
 * 0..500 gives CalculatedGradient 0.5 and CalculatedOffset 500 - 0.5*1000 = 0.
 */
namespace Zalretec.FCEditor.Models.Sequencer.Instructions;

public class ConverterBlock
{
    public string Input { get; set; }
    public int LowerInputLimit { get; set; }
    public int UpperInputLimit { get; set; }
    public int LowerOutputLimit { get; set; }
    public int UpperOutputLimit { get; set; }
    /// <summary>
    /// Equal input limits give an infinite or NaN gradient instead of throwing, because the
    /// division is done in double.
    /// </summary>
    public double CalculatedGradient => (double)(UpperOutputLimit - LowerOutputLimit) / (UpperInputLimit - LowerInputLimit);
    public int CalculatedOffset => (int)(UpperOutputLimit - CalculatedGradient * UpperInputLimit);
}
