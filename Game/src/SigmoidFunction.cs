/*
 * Eases a float or Vector3 from a start to an end value over a set time along the ASHelper.Sigmoid
 * curve. Set stores both values and restarts the clock. Each GetValue call advances the clock by
 * the elapsed time passed in and returns start×(1−s)+end×s. A time of zero or less makes GetValue
 * return the end value at once.
 */
using UnityEngine;

public class SigmoidFunction<ValueType>
{
    ValueType startValue;
    ValueType endValue;
    float animationTime;
    float currentTime;
    public SigmoidFunction()
    {
    }

    public void Set(ValueType start, ValueType end, float time)
    {
        startValue = start;
        endValue = end;
        animationTime = time;
        currentTime = 0f;
    }

    /// <summary>
    /// ValueType must be Vector3 or float, since anything that is not a Vector3 is unboxed as a
    /// float.
    /// </summary>
    static ValueType MulFloat(ValueType x, float y)
    {
        if (x is Vector3)
            return (ValueType)(object)((Vector3)(object)x * y);
        return (ValueType)(object)((float)(object)x * y);
    }

    static ValueType Add(ValueType x, ValueType y)
    {
        if (x is Vector3)
            return (ValueType)(object)((Vector3)(object)x + (Vector3)(object)y);
        return (ValueType)(object)((float)(object)x + (float)(object)y);
    } 

    public ValueType GetValue(float elapsed)
    {
        currentTime += elapsed;
        if (animationTime <= 0f)
            return endValue;
        
        float zeroToOne = ASHelper.Sigmoid(currentTime / animationTime);
        return Add( MulFloat(startValue, 1f - zeroToOne) , MulFloat( endValue, zeroToOne));
    }

    public ValueType GetEndValue()
    {
        return endValue;
    }

}
