using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvarix.Crafting.Embroidery
{
    [Obsolete("MathsHelpers is now available in a common location - please use quasaBex.App.Shared.Embroidery.MathsHelpers instead.", false)]
    public static class MathsHelpers
    {
        /// <summary>
        /// Rounds towards positive infinity at one decimal place: 1.21 gives 1.3 and -1.29 gives
        /// -1.2.
        /// </summary>
        internal static float RoundUp1dp(float x)
        {
            return (float)((Math.Ceiling(x*10))/10.0);
        }

    /// <summary>
    /// Ensures the provided angle (in radians) will be reversed to be an equivalent angle
    /// in radians within the range [-PI, PI]. eg. correctAngleInRadiansToMinusPiPlusPiRange(1.5 * PI) would return
    /// -0.5 * PI as the angle 1.5 * PI is outside of the range [-PI, PI].
    /// </summary>
    /// <param name="angleInRadians">angle in [-PI, PI] or outside of that range</param>
    /// <param name="degreesDecimalPoints">the number of decimal points to be rounded of at the degrees level</param>
    /// <returns>the corrected angle in radians in the range [-PI, PI] even if the angleInRadians is outside of that range</returns>
    public static double CorrectAngleInRadiansToMinusPiPlusPiRange(double angleInRadians, int degreesDecimalPoints = 1)
    {
      // The cast to decimal throws OverflowException for NaN, infinity or a value beyond the
      // decimal range.
      decimal degreesInt = (decimal)(angleInRadians * 180.0 / Math.PI);

      double ResultFromDec()
      {
        return (double)degreesInt * (Math.PI / 180.00);
      }

      // Rounding happens before the range check and uses banker's rounding, so even an in-range
      // angle comes back rounded.
      degreesInt = Math.Round(degreesInt, degreesDecimalPoints);
      if (new decimal(-180.0) <= degreesInt && degreesInt <= new decimal(180.0))
      {
        return ResultFromDec();
      }

      if (degreesInt > new decimal(180.0))
      {
        // Both bounds are inclusive: 540 degrees gives ceil(360/360)=1 and ends at 180, while 541
        // gives 2 and ends at -179.
        decimal multi = Math.Ceiling((degreesInt - (new decimal(180.0))) / new decimal(360.0));
        degreesInt -= multi * (new decimal(360.0));
      }

      if (degreesInt < new decimal(-180.0))
      {
        decimal multi = Math.Ceiling((-degreesInt - (new decimal(180.0))) / new decimal(360.0));
        degreesInt += multi * (new decimal(360.0));
      }

      return ResultFromDec();
    }

        /// <summary>
        /// Lazy: each value re-enumerates xys, so it is read four times, and an empty sequence
        /// throws InvalidOperationException when enumerated.
        /// </summary>
        public static IEnumerable<float> BoundOfPointsF<T>(IEnumerable<T> xys, Func<T, float> xGetter, Func<T, float> yGetter)
        {
            //list has 4 float values: x0,y0 and x1,y1
            yield return xys.Select(v => xGetter(v)).Min();
            yield return xys.Select(v => yGetter(v)).Min();
            yield return xys.Select(v => xGetter(v)).Max();
            yield return xys.Select(v => yGetter(v)).Max();
        }
    }
}
