/*
 * Declares an empty public class with no members or behavior.
 */
namespace quasaBex.DesignPlacement;

public class PlatformClass1
{
}
