/*
 * Declares an empty public class with no fields or methods.
 */
namespace EmbroideryApp;
public class PlatformClass1
{

}
