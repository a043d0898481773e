/*
 * Serializable range with outer limits and an inner selected min and max; Random picks a float
 * within the selected pair.
 */
using UnityEngine;

namespace Assets.Scripts.Inspector.Properties
{
  [System.Serializable]
  public class MinMaxSlider
  {
    public float minLimit;
    public float minValue = 0.4f;
    public float maxValue = 0.6f;
    public float maxLimit = 1.0f;

    public MinMaxSlider()
    {
      minValue = 0.4f;
      maxValue = 0.6f;
      minLimit = 0f;
      maxLimit = 1f;
    }

    public MinMaxSlider(float minValue, float maxValue, float minLimit, float maxLimit)
    {
      this.minValue = minValue;
      this.maxValue = maxValue;
      this.minLimit = minLimit;
      this.maxLimit = maxLimit;
    }

    public override string ToString()
    {
      return $"{minLimit}||  {minValue}  to  {maxValue}  ||{maxLimit}";
    }

    public float Random()
    {
      // The float overload of Range includes both ends, so the defaults give a value from 0.4 to
      // 0.6.
      return UnityEngine.Random.Range(minValue, maxValue);
    }
  }
}
