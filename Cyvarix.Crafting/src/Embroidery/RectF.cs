/*
 * Stores a float rectangle as X, Y, Width and Height, and converts edge values to and from them:
 * setting left or top keeps the opposite edge fixed, while setting right or bottom keeps X or Y
 * fixed.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Embroidery
{
    [Obsolete("RectF is now available in a common location - please use quasaBex.App.Shared.Embroidery.RectF instead.", false)]
    public struct RectF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public float left // equivalent to X
        {
            get { return X; }
            set
            {
                // Read right before X changes, because it is derived from X; e.g. X=2, Width=5
                // gives right 7, and left=4 then sets Width to 3.
                float originalRight = right;
                X = value;
                Width = originalRight - value; // to ensure bottom right point stays as before
            }
        }

        public float top // equivalent to Y
        {
            get { return Y; }
            set
            {
                float originalbottom = bottom;
                Y = value;
                Height = originalbottom - value; // to ensure bottom right point stays as before
            }
        }

        public float right
        {
            get { return X + Width; }
            // Only Width changes, so a value below X gives a negative Width.
            set { Width = (value) - X; }
        }

        public float bottom
        {
            get { return Y + Height; }
            set { Height = (value) - Y; }
        }



    }
}
