using UnityEngine;

public static class NumberExtensionMethods
{
    /// <summary>
    /// Increments the number and loops it back to 0 if it exceeds the specified range.
    /// This is useful for cycling through values in a fixed range, such as animation frames.
    /// </summary>
    /// <param name="number">The current number to increment.</param>
    /// <param name="range">The maximum value before looping back to 0.</param>
    /// <returns>The incremented and looped number.</returns>
    public static int IncrementAndLoopToZero(this int number, int range)
    {
        // range must not be 0, or the modulo throws DivideByZeroException. The result stays in
        // 0..range-1 for non-negative input, e.g. (4 + 1) % 5 = 0.
        return (number + 1) % range;
    }
}
