/*
 * Turns a row-major 0/1 bitmap into outline paths. The simple algorithm reduces all pixels equal
 * to 1 to one bounding rectangle, returned both as an SVG-style path string and as a closed point
 * list. BorderTracer is a factory-made wrapper whose interface method forwards to it.
 */
namespace CraftingDocumentNS.ImageAlgorithms
{
	public class BorderTracerAlgorithmSimple : IBorderTracer 
	{
	  public (string pathCommand, (int x,int y,int onOff)[][] polyPoints, BorderTracerFillRule fillRule)[] Convert01BitmapToPathEdges(byte[] bitmap, int width, int height, int leastPointsNeedsForHole)
	  {
	    bool Tested(int x, int near, Func<int,byte> getter)
	    { 
	      return Enumerable.Range(0,near).Select(getter).Any(
	      		(p) => p == 1
	      	);  
	    }
	    // Left is the first column, scanning up from x = 0, that holds any 1 at index x + y *
	    // width. Right, Top and Bottom scan the same way from the other sides, and bytes other
	    // than 1 count as empty.
	    int? Left = Enumerable.Range(0,width).Where(x=>Tested(x,height,y=> bitmap[x + y * width])).Select(x => (int?)x).FirstOrDefault();
	    int? Right = Enumerable.Range(0,width).Reverse().Where(x=>Tested(x,height,y=>bitmap[x + y * width])).Select(x => (int?)x).FirstOrDefault();
	    int? Top = Enumerable.Range(0,height).Where(y=>Tested(y,width,x=>bitmap[x + y * width])).Select(y => (int?)y).FirstOrDefault();
	    int? Bottom = Enumerable.Range(0,height).Reverse().Where(y=>Tested(y,width,x=>bitmap[x + y * width])).Select(y => (int?)y).FirstOrDefault();
	    // All four are null together when no pixel is 1, which gives an empty result. Bounds are
	    // inclusive, so a lone pixel at (3,5) yields a zero-size rectangle at that point.
	    if(Left!=null && Top != null && Right!=null && Bottom != null)
	    {
	      int right = Right.Value;
	      int top = Top.Value;
	      int bottom = Bottom.Value;
	      int left = Left.Value;
	      // Five corners, each with onOff 1; the last repeats the first to close the ring.
	      var rect = (new[]{(left,top,1),(right,top,1),(right,bottom,1),(left,bottom,1),(left,top,1)});
	      var poly = (new[] {rect});
		  return([
	        ($"M{left},{top} L{right},{top} L{right},{bottom} L{left},{bottom}z", poly, BorderTracerFillRule.EvenOdd)
	      ]);
	    } 
	    else
	    {
	      return Enumerable.Empty<(string pathCommand, (int x, int y, int onOff)[][] polyPoints, BorderTracerFillRule fillRule)>().ToArray();
	    }
	  }
	}

	public class BorderTracer : IBorderTracer
	{
		(string pathCommand, (int x, int y, int onOff)[][] polyPoints, BorderTracerFillRule fillRule)[] IBorderTracer.Convert01BitmapToPathEdges(byte[] bitmap, int width, int height, int leastPointsNeedsForHole)
		{
			return new BorderTracerAlgorithmSimple().Convert01BitmapToPathEdges(bitmap,width,height,leastPointsNeedsForHole);
		}

		public static BorderTracer Create()
	  {
		return new BorderTracer();
	  }
	  
	}
}
