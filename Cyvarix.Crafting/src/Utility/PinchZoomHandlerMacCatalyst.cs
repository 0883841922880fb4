/*
 * Turns a pinch scale factor into a zoom value clamped to 50..160, returning 110 if the
 * calculation throws.
 */
namespace Cyvarix.Crafting.Utility
{
    public static class PinchZoomHandlerMacCatalyst
    {
        public static int CalculateZoomValue(double scale)
        {
            int result = 0;
            try
            {
                if (scale >= 1.0)
                {

                    result = 110 + (int)((scale - 1.0) * 500);

                }
                else if ((scale < 1.0) && (scale >= 0.5))
                {

                    result = 90 - (int)((1 - scale) * 500);

                }
                // Examples: 1.1 gives 110 + 50 = 160, 0.96 gives 90 - 20 = 70, and any scale below
                // 0.5 keeps 0 and clamps to 50.
                result = Math.Clamp(result, 50, 160);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in CalculateZoomValue " + e.Message);
                return 110;
            }
            return result;
        }
    }
}
