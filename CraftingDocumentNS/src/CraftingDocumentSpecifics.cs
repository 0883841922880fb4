using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace CraftingDocumentNS
{
	public struct XY : IEquatable<XY>
	{
		public float	x;
		public float	y;

		public override bool	Equals(object obj)
		{
			if ( obj is XY xy )
			{
				return Equals(xy);
			}
			return false;
		}

		public override int		GetHashCode()
		{
			var	tmp	=	(x, y);
			return tmp.GetHashCode();
		}

		public bool				Equals(XY other)
		{
			return x == other.x && y == other.y;
		}
	}

	public struct CraftingDocumentRGB : IEquatable<CraftingDocumentRGB>
	{
		public byte		r;
		public byte		g;
		public byte		b;

		/// <summary>
		/// Strips any leading '#' characters, then parses hex as 0xRRGGBB. "#ff8000" gives
		/// 255,128,0, and a short value fills the low bytes first: "ff" is blue only. Non-hex text
		/// throws.
		/// </summary>
		public static CraftingDocumentRGB	FromHex(string x)
		{
			while ( x.StartsWith("#") )
			{
				x = x.Substring(1);
			}
			var						U		=	int.Parse(x, System.Globalization.NumberStyles.HexNumber);
			return	new CraftingDocumentRGB()
			{
				r	=	(byte)((U >> 16) & 255),
				g	=	(byte)((U >> 8) & 255),
				b	=	(byte)((U >> 0) & 255),
			};
		}

		// Much better to include '#' in anticipation of html specification where color attributes must start with # to indicate hex.
		public string			Hex		=>	$"#{r:x2}{g:x2}{b:x2}";

		public override bool	Equals(object obj)
		{
			if ( obj is CraftingDocumentRGB x )
			{
				return Equals(x);
			}
			return false;
		}

		public override int		GetHashCode()
		{
			var	tmp	=	(r, g, b);
			return tmp.GetHashCode();
		}

		public bool				Equals(CraftingDocumentRGB other)
		{
			return r == other.r && g == other.g && b == other.b;
		}
	}

	//	----------------------------------------

	/// <summary>
	/// Wizardry of images.
	/// </summary>
	public class ImageWizard	:	IImageWizard
	{
		public ImageWizard()
		{
		}

		/// <summary>
		/// Lets the class reach its own explicitly implemented IImageWizard members.
		/// </summary>
		private IImageWizard	IIWConst	=>	this;


		#region Get reduced-colours image

		/// <summary>
		/// Create a new SKImage that has been reduced down to a desired number of colours.
		/// Return null in case of error.
		/// </summary>
		private static SKImage?		CreateReducedColoursImage(SKImage source, int targetNumberOfColours)
		{
			SKBitmap?		bmpSource;
			try
			{
				bmpSource	=	SKBitmap.FromImage(source);
				if ( bmpSource == null )
				{
					return null;
				}
			}
			catch
			{
				// some color formats fail if exceptional.
				return null;
			}

			var						pixelsIn		=	bmpSource.Pixels.Where(c => c.Alpha >= 128).Select(c => (c.Red << 16) + (c.Green << 8) + c.Blue);

			var						(pixelsOut, _)	=	CraftingDocumentNS.ImageAlgorithms.Octtree.Process(pixelsIn, targetNumberOfColours, level: 4);

			using ( bmpSource )
			{
				bmpSource.Pixels		=	GetPixels(bmpSource.Pixels, pixelsOut).ToArray();
				return SKImage.FromBitmap(bmpSource);
			}
		}

		/// <summary>
		/// Repeats the alpha test so the transformed values pair with opaque pixels in order. If
		/// the values run out, the remaining pixels become transparent.
		/// </summary>
		private static IEnumerable<SKColor>		GetPixels(IEnumerable<SKColor> pixels, IEnumerable<int> pixelsTransformed)
		{
			using var	en	=	pixelsTransformed.GetEnumerator();
			foreach ( var c in pixels )
			{
				if ( c.Alpha < 128 )
				{
					yield return	SKColors.Transparent;
				}
				else if ( en.MoveNext() )
				{
					var	iPixel	=	en.Current;

					var	r	=	(iPixel >> 16) & 255;
					var	g	=	(iPixel >>  8) & 255;
					var	b	=	(iPixel >>  0) & 255;
					yield return	new SKColor((byte)r, (byte)g, (byte)b);
				}
				else
				{
					yield return	SKColors.Transparent;	//	should never reach here.
				}
			}
		}

		/// <summary>
		/// Holds a single key/value pair; Set replaces it. Lookup compares keys with Equals, so K
		/// needs value equality, which (int, int) has.
		/// </summary>
		class Cache<K, V> where V : class
		{
			private	bool		_isValid;

			public bool		IsValid {get;}
			public K		Key {get; private set;} = default!;
			public V		Value {get; private set;} = default!;

			/// <summary>
			/// Only if IsValid is True, when the Lookup function returns True.
			/// </summary>
			public bool		Lookup(K key, out V value)
			{
				if ( _isValid )
				{
					if ( key.Equals(Key) )
					{
						value	=	Value;
						return true;
					}
				}

				value	=	default!;
				return false;
			}

			public void		Set(K key, V value)
			{
				Key			=	key;
				Value		=	value;
				_isValid	=	true;
			}

			public void		Clear()
			{
				_isValid	=	false;
				Value		=	default!;
			}
		}


		#endregion

		#region IImageWizard implementation

		//	---- IImageWizard implementation

		SKImage?			IImageWizard.			Image
		{
			// The image is assigned first so the cache key below uses the new image's id.
			set
			{
				_image	=	value;

				//	If not already tracked, give this new image instance a unique id.
				IndexForImage(_image);

				//	if a new image, discard cache for ReducedColoursImgaeChanged.
				DeleteCacheForReducedColoursIfInvalid();
			}

			get					=>	_image;
		}
		int			IImageWizard.			ReducedColours
		{
			set
			{
				_reducedColours	=	value;

				//	if new value, discard cache for ReducedColoursImgaeChanged.
				DeleteCacheForReducedColoursIfInvalid();
			}

			get					=>	_reducedColours;
		}

		event EventHandler? IImageWizard.	ReducedColoursImageChanged
		{
			add
			{
				_reducedColoursImageChanged += value;
			}

			remove
			{
				_reducedColoursImageChanged	-= value;
			}
		}

		/// <summary>
		/// If we know the available image, reduce the colours, return Yes. If not, then return false and kick off a 
		/// deferred routine to reduce the colours which can be accessed via ReducedColoursImgaeChanged event.
		/// </summary>
		bool		IImageWizard.			TryGetImageForReducedColours(out SKImage? reduceColoursImageOrNull, int? scheduleUpdateInMilliseconds)
		{
			//	if we have a valid cache, set that result.
			if ( _cache.Lookup(CacheForReducedColoursKey, out var	image) )
			{
				reduceColoursImageOrNull	=	image;
				return true;
			}

			reduceColoursImageOrNull	=	null;

			if ( scheduleUpdateInMilliseconds != null )
			{
				ScheduleReducedColoursUpdate(scheduleUpdateInMilliseconds.Value);
			}
			return false;
		}


		#endregion

		#region Implementation details

		/// <summary>
		/// Gets the unique index for a particular image instance. This is to allow
		/// our cache comparisons to work and ignore copies of images that contain
		/// the same stuff -- the cache only needs to know about 1 image instance,
		/// not 2 images that have the same data.
		/// </summary>
		private int		IndexForImage(SKImage? image)
		{
			if ( image == null )
			{
				return -1;
			}

			//	lookup based on memory reference, so that each image instance
			//	gets its own id.

			var	x	=	from kvp in		_imageCounterDict
						where			ReferenceSameThing(kvp.Key, image)
						select			kvp.Value;

			if ( x.Any() )
			{
				return x.First();
			}
			else
			{
				var	n	=	++_imageCounter;
				_imageCounterDict[new(image)]	=	n;
				return n;
			}

			bool	ReferenceSameThing<T>(System.WeakReference<T> a, T b) where T : class
			{
				return a.TryGetTarget(out var x) && ReferenceEquals(x, b);
			}
		}

		//	----	state

		private	SKImage?						_image;
		private	int								_imageCounter;
		/// <summary>
		/// -1 means no colour count has been set; scheduling requires at least 1.
		/// </summary>
		private int	_reducedColours	=	-1;
		private	event EventHandler?				_reducedColoursImageChanged;

		//	two integers used to calculate ids for two images -- the source image and the reduced-colours image.
		private Dictionary<WeakReference<SKImage>, int>		_imageCounterDict	=	new();

		Cache<(int, int), SKImage>							_cache	=	new ();

		private (int, int)		CacheForReducedColoursKey
			=>	(IndexForImage(_image), _reducedColours);


		/// <summary>
		/// Kick off a task to reduce the colours in the background after a delay.
		/// </summary>
		private void	ScheduleReducedColoursUpdate(int milliseconds)
		{
			// Snapshots the inputs so the task can detect a change made while it waited or worked.
			var im	=	_image;
			var rc	=	IIWConst.ReducedColours;

			if ( im == null || rc < 1 )
			{
				return;
			}

			Task.Run(async () =>
			         	     {
			         	     	 // Every call starts its own task. Any change made during the
			         	     	 // delay makes that task exit at the check below.
			         	     	 await Task.Delay(milliseconds);

			         	         //	if we are out of date, do nothing.
			         	         if ( im != _image || rc != IIWConst.ReducedColours )
			         	         {
			         	             return;
				         	     }

			         	         // Runs on a thread-pool thread. The check is repeated afterwards
			         	         // because the reduction is slow and the inputs may change
			         	         // meanwhile.
			         	         var	reducedColorImg	=	ImageWizard.CreateReducedColoursImage(im, rc);

			         	         //	if we are out of date, do nothing.
			         	         if ( im != _image || rc != IIWConst.ReducedColours )
			         	         {
			         	             return;
				         	     }

			         	         if ( reducedColorImg == null )
			         	         {
			         	             return;
		         	             }

			         	         //	cache the result, raise event.
			         	         _cache.Set((IndexForImage(im), rc), reducedColorImg);
			         	         // Raised on the background thread, so handlers that touch the UI
			         	         // must marshal to it themselves.
			         	         _reducedColoursImageChanged?.Invoke(this, EventArgs.Empty);
			         	     }
			         	);
		}


		private void				DeleteCacheForReducedColoursIfInvalid()
		{
			if ( !_cache.Lookup(CacheForReducedColoursKey, out var _) )
			{
				_cache.Clear();
			}
		}



		#endregion
	}
}
