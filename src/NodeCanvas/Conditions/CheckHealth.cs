/*
 * Condition that compares the agent's health, as a fraction of its maximum, against Value using
 * the chosen comparator. The info label shows the threshold as a whole percent.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Conditions
{
  [Name("Check Health")]
  [Category("BELTENIX - AI")]
  [AgentType(typeof (Entity))]
  public class CheckHealth : ConditionTask
  {
    public enum ComparisonMode
    {
      IsLessThan,
      IsEqual,
      IsGreaterThan
    }

    public Entity Agent { get { return agent as Entity; } }
    public ComparisonMode Comparator;
    public BBFloat Value = .5f;

    protected override string info
    {
      get
      {
        string result = "Health";

        switch (Comparator)
        {
          // Any comparator value that is not listed falls back to less-than, both here and in
          // OnCheck.
          case ComparisonMode.IsLessThan:
          default:
            result += " < ";
            break;
          case ComparisonMode.IsEqual:
            result += " == ";
            break;
          case ComparisonMode.IsGreaterThan:
            result += " > ";
            break;
        }

        // The cast truncates, so 0.555 shows as 55%.
        result += ((int)(Value.value * 100)).ToString();
        result += "%";

        return result;
      }
    }

    protected override bool OnCheck()
    {
      // The float cast keeps the division fractional; e.g. 30 of 40 gives 0.75.
      float healthPercentage = (float) Agent.Health.Value / Agent.Health.MaxValue;

      switch (Comparator)
      {
        case ComparisonMode.IsLessThan:
        default:
          return healthPercentage < Value.value;
        case ComparisonMode.IsEqual:
          // Equality is exact: 0.5 matches 20 of 40 but not a ratio of 0.5001.
          return healthPercentage == Value.value;
        case ComparisonMode.IsGreaterThan:
          return healthPercentage > Value.value;
      }
    }
  }
}
