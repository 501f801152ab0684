using Xunit;
public class SmokeTests { [Fact] public void Runs() { Assert.Equal(15.0, Zalretec.Formulator.Formulator.ApplyFormula(7, "x*2+1")); } }
