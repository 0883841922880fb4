/*
 * Adds vector-style push_back, size, empty and resize to List<T>, each mapping onto the List
 * equivalent.
 */
namespace CraftingDocumentNS.StlExtensions
{
	public static class StlExtensionsClass
	{
	  public static void push_back<T>(this List<T> t, T v)
	  {
	    t.Add(v);
	  }

	  public static int size<T>(this List<T> t) => t.Count;

	  public static bool empty<T>(this List<T> t) => t.Count == 0;

	  /// <summary>
	  /// Grows by appending default(T) and shrinks by removing from the end, so resize(3) on [a]
	  /// gives [a, default, default].
	  /// </summary>
	  public static void resize<T>(this List<T> t, int n) 
	  {
	      if(n==0)
	      {
	        t.Clear();
	      }
	      else 
	      {
	        while(t.Count<n)
	        {
	            t.Add(default);
	        }
	        while(t.Count>n)
	        {
	            t.RemoveAt(t.Count-1);
	        }
	      }
	  }
	}
}
