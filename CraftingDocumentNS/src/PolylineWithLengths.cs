/*
 * Stores a polyline with the running arc length at each vertex and maps a parameter t to a
 * position or a length. The integer part of t picks a segment and the fraction interpolates within
 * it. ZeroForLen inverts Len by bisection, and FindTsToMakeAccurateLines uses it to pick the t
 * values that cover an arc-length span, stepping through every vertex in between.
 */
namespace CraftingDocumentNS
{
	public class PolylineWithLengths
	{
		
		public List <(float offsetX,float offsetY)> XYs { get; private set; }
		public List<float> Lengths { get; private set; }
		
		float MaxLength => Lengths.Count() == 0 ? 0 : Lengths[Lengths.Count - 1];
		
		public PolylineWithLengths(List<(float offsetX, float offsetY)> xys)
		{
		  this.XYs = xys;
		  CalculateLengths();
		}
		
		public Func<float,(float,float)> MakeFxyForWholeCurve()
		{
			var just = Math.Max(1, XYs.Count - 1);
		  (float,float) fxy(float t) => Fxy(t * just);
		  return fxy;
		}
		
		/// <summary>
		/// Lengths[i] is the cumulative distance from the first vertex to vertex i, so for
		/// (0,0),(3,0),(3,4) it is [0, 3, 7].
		/// </summary>
		void CalculateLengths()
		{
			List<float> lengths = [];
		  var px=0f;
		  var py=0f;
		  var pLen = 0f;
		  foreach (var (xy,c) in XYs.Select((xy, c) => (xy , c)))
		  {
		  	var (x,y) = xy;
		    if (c == 0)
		    {
		      pLen = 0;
		      lengths.Add(pLen); // Initialize the first value
		    }
		    else
		    {
		      var len = Hypot(px - x, py - y);
		      len += pLen;
		      pLen = len;
		      lengths.Add(len);
		    }
            (px, py) = (x, y);
          }
		  Lengths = lengths;
		}
		
		public (float x, float y) Fxy(float t)
		{		
			if(XYs.Count == 0)
			{
				return (0f,0f);
			}
			// Out-of-range t clamps to the end points: with the example above, Fxy(5) is (3,4),
			// while Fxy(1.5) interpolates to (3,2).
			if( t >= (XYs.Count - 1))
			{
				return XYs.Last();
			}
			if( t < 0)
			{
				return XYs.First();
			}
			if( XYs.Count == 1)
			{
				return XYs.First();
			}

			var intT = (int)t;
			var fraction = t - intT;

			var p0 = XYs[intT];
			var p1 = XYs[intT + 1];
			return (p1.offsetX * fraction + p0.offsetX * (1 - fraction),p1.offsetY * fraction + p0.offsetY * (1 - fraction));
		}
		
		public float Len(float t)
		{
			// Len(1.5) gives 3 + (7 - 3) * 0.5 = 5; t must stay within 0..Count-1 or the Lengths
			// index read throws.
			var intT = (int)t;
			var fraction = t - intT;
			var length = Lengths[intT];
			if(intT+1 < XYs.Count)
			{
			  length += (Lengths[intT+1] - length) * fraction;			
			}
			return length;
		}
		
		public float ZeroForLen(float len)
		{
		  float fLen(float t) => Len(t) - len;		
		  var maxLen = MaxLength;
		  var lenTolerance = 0.01f;
	      if(len >= maxLen)
		  {
		  	return Lengths.Count() - 1;
		  }
	      if(len <= 0f)
		  {
		  	return 0;
		  }
		  {
		  	var low = 0f;
		  	var high = Lengths.Count() - 1f;
		     
			// Len never decreases as t grows, so keeping the half whose ends differ in sign
			// brackets the answer. The loop stops once Len(mid) is within 0.01 of the target, or
			// else after 128 halvings.
			for(var i=0; i < 128; i++)
			{
			  	var mid = low * 0.5f + high * 0.5f;
			  	if( fLen(low) * fLen(mid) >= 0)
			  	{
			  		low = mid;
			  	}
			  	else
			  	{
			  		high = mid;
			  	}	  
			  	var lenError = Math.Abs(fLen(mid));
			  	if(lenError < lenTolerance ) 
			  	{
			  		return mid;
			  	}
			}
		    return low * 0.5f + high * 0.5f;
		  }	  
		}

		internal static float Distance((float x0,float y0) a, (float x1,float y1)b)
		{
			return Hypot(a.x0 - b.x1,a.y0 -b.y1);
		}

		internal static float Hypot(float dx,float dy)
		{
			return (float)Math.Sqrt(dx*dx + dy*dy);
		}
	}	
	
	public static class PolylineWithLengthsHelpers
	{
		public static IEnumerable<float> FindTsToMakeAccurateLines
		  (this PolylineWithLengths pl, float len0, float len1, bool isLineNotMove, float tolerance
		  )
		{
			var xys = pl.XYs;

		    // A move needs only its end point, so only the t for len1 is produced.
		    if (!isLineNotMove)
		    {
				var t = pl.ZeroForLen(len1);
				yield return t;
            }
		    else
		    {
					var fxy = pl.MakeFxyForWholeCurve();
					TryWithSubdiv(1, out var pctError);
					var subdiv = 1;
					foreach(var t in UseSubdiv(subdiv)) yield return t;
		    }

		    yield break;

			void TryWithSubdiv(int subdivToTry,out float pctError)
            {
				(float x, float y)[] MakeXYs()
				{
					return TryTs(subdivToTry, includeFirst: true)
							.Select(t =>
							{
								return pl.Fxy(t);
							})
							.ToArray();
				}

	            var lenPl = new PolylineWithLengths(MakeXYs().ToList());
	            var mpl = lenPl.Lengths[lenPl.Lengths.Count - 1];
	            // Percent error of the chord path's length against the requested span, taken
	            // relative to the smaller of the two and floored at 0.0001 to avoid dividing by
	            // zero.
	            var diff = Math.Abs(mpl - (len1 - len0));

	            pctError = diff * 100f  /
	            	Math.Max(0.0001f, Math.Min(mpl, len1 - len0));
			}

			IEnumerable<float> UseSubdiv(int subdivToUse)
			{
				foreach(var t in TryTs(subdivToUse,includeFirst:false)) yield return t;
			}

			IEnumerable<float> TryTs(int subdiv, bool includeFirst)
			{
				var tsList = new List<float>();
				var min = pl.ZeroForLen(len0);
				var max = pl.ZeroForLen(len1);

			    tsList.Add(min);
			    tsList.Add(max);
			    // Adds each whole-number t (a vertex) strictly inside the span. With lengths
			    // [0,3,7], len0 = 1 and len1 = 6 give min 1/3 and max 1.75, so the list becomes
			    // 1/3, 1, 1.75.
			    for(var i = (int)Math.Floor(min); i <= (int)Math.Ceiling(max); i++)
			    {
			    	if(min < i && i < max)
			    	{
			    		tsList.Add(i);
			    	}
				}

				var prev = float.MinValue;
				foreach (var (v, ix) in tsList.OrderBy(x=>x).Select((x, ix) => (x, ix)))
				{
					// Skipping the first sorted value drops the start point. prev is still
					// updated, so a duplicate of the start is dropped too, and later repeats are
					// compared only with their predecessor.
					if (!(ix==0 && !includeFirst))
					{
				        if (v != prev)
				        {
				            yield return v;
				        }
				    }
			        prev = v;
				}
			}
		}
	}	
}
